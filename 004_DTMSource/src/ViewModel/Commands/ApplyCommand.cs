/*
 * Applies the active edit context's pending changes by committing it with true. The base class
 * calls Execute only while that context exists and has changes.
 */
using System.Windows.Threading;
using uDTM.Common;
using uFdiDtm.DeviceUI.Model;

namespace CALVELIX.Ui.ViewModel.Commands
{
    /// <summary>
    /// Applies the changes of the active edit context.
    /// </summary>
    public class ApplyCommand : EditContextCommandBase
    {
        public ApplyCommand(Dispatcher dispatcher, EditContextManager editContextManager, ILogger log)
            : base(dispatcher, editContextManager, log)
        {
        }

        protected override void Execute(EditContext editContext)
        {
            _Log.Info("ApplyCommand::Execute: applying the changes of the edit context");
            editContext.Commit(true);
        }
    }
}
