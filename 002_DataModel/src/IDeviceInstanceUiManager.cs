using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.DataModel;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
    /// <summary>
    /// Operations follow the classic Begin/End asynchronous pattern: the IAsyncResult a Begin
    /// method returns is what its matching End method takes, and asyncState comes back as that
    /// result's AsyncState.
    /// </summary>
    public interface IDeviceInstanceUiManager
    {
        /// <summary>
        /// Asynchronously launches the process of building a complete Uid via <seealso cref="IUidRenderer"/>.
        /// </summary>
        /// <param name="editContext">The context of the device to build the panel for.</param>
        /// <param name="traceLevel"></param>
        /// <param name="asyncCallback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        System.IAsyncResult BeginCreateUidRenderer(IEditContext editContext,
                                               string nodePath,
                                               uFDI.Infrastructure.Frame.TraceEventTypes traceLevel,
                                               uFDI.Infrastructure.Dtm.Ui.Context context,
                                               Fdi.Ui.View.ViewsFactory customViewFactory,
                                               System.AsyncCallback asyncCallback, object asyncState);

        /// <summary>
        /// Completes an operation launched via <seealso cref="BeginCreateUidRenderer"/>.
        /// </summary>
        /// <param name="asyncOperation"></param>
        /// <returns></returns>
        IUidRenderer EndCreateUidRenderer(System.IAsyncResult asyncOperation);
        /// <summary>
        /// Takes the IAsyncResult from BeginCreateUidRenderer only. Pending-action creation has no
        /// cancel method, so once begun it can only be finished through EndCreatePendingAction.
        /// </summary>
        void CancelCreateUidRenderer(System.IAsyncResult asyncOperation);

        /// <summary>
        /// Asynchronously launches the process of creating an <seealso cref="IPendingAction"/>.
        /// </summary>
        /// <param name="editContext">The context of the device to create the action for.</param>
        /// <param name="traceLevel"></param>
        /// <param name="asyncCallback"></param>
        /// <param name="asyncState"></param>
        /// <returns></returns>
        System.IAsyncResult BeginCreatePendingAction(string actionTitle, string actionHelp,
                                               IEditContext editContext,
                                               uFDI.Infrastructure.Frame.TraceEventTypes traceLevel,
                                               uFDI.Infrastructure.Dtm.Ui.Context context,
                                               Fdi.Ui.View.ViewsFactory viewsFactory,
                                               System.AsyncCallback asyncCallback, object asyncState);

        /// <summary>
        /// Completes an operation launched via <seealso cref="BeginCreatePendingAction"/>.
        /// </summary>
        /// <param name="asyncResult"></param>
        /// <returns></returns>
        IPendingAction EndCreatePendingAction(System.IAsyncResult asyncResult);
    }

}
