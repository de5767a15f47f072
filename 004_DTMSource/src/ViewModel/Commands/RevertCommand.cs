/*
 * Discards the active edit context's pending changes by committing it with false. As with apply,
 * the base class calls Execute only while the context exists and has changes.
 */
using System.Windows.Threading;
using uDTM.Common;
using uFdiDtm.DeviceUI.Model;

namespace CALVELIX.Ui.ViewModel.Commands
{
    /// <summary>
    /// Throws away the changes of the active edit context.
    /// </summary>
    public class RevertCommand : EditContextCommandBase
    {
        public RevertCommand(Dispatcher dispatcher, EditContextManager editContextManager, ILogger log)
            : base(dispatcher, editContextManager, log)
        {
        }

        protected override void Execute(EditContext editContext)
        {
            _Log.Info("RevertCommand::Execute: reverting the changes of the edit context");
            editContext.Commit(false);
        }
    }
}
