using System;
using System.Threading;
using System.Threading.Tasks;
using Fdi.Ui;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace FdiUiHost
{
    /// <summary>
    /// The host's edit context: values are written to the device at once, so there is nothing to commit or revert.
    /// </summary>
    internal sealed class DeviceEditContext : IEditContext
    {
        private readonly DeviceStandIn _device;

        public DeviceEditContext(DeviceStandIn device)
        {
            _device = device;
        }

        public event ActionButtonDelegate ActionEnabled;

        public IAccessControl AccessControl => _device;

        public IDeviceModel DeviceModel => _device;

        public bool HasChanges => false;

        /// <summary>
        /// Runs the device's action: each action request it raises is handed to the pending action, whose
        /// answer goes back to the device; the user's abort is passed on to it.
        /// </summary>
        public void InvokeAction(NodeSpecifier node, IPendingAction pendingAction)
        {
            var abort = new CancellationTokenSource();
            pendingAction.AbortRequestedByUser += (sender, args) => abort.Cancel();
            _device.BeginInvokeAction(
                node,
                request => pendingAction.EndHandleActionRequest(
                    pendingAction.BeginHandleActionRequest(request, this, TraceEventTypes.Warning, Context.Online, null, null, null)),
                abort.Token,
                asyncResult =>
                {
                    bool succeeded = true;
                    try
                    {
                        _device.EndInvokeAction(asyncResult);
                    }
                    catch (Exception)
                    {
                        succeeded = false;
                    }

                    pendingAction.ActionExecutionFinished(succeeded);
                },
                null);
        }

        public IAsyncResult BeginCommit(AsyncCallback asyncCallback, object state) => Completed(asyncCallback, state);

        public void EndCommit(IAsyncResult asyncResult)
        {
        }

        public IAsyncResult BeginRevert(AsyncCallback asyncCallback, object state) => Completed(asyncCallback, state);

        public void EndRevert(IAsyncResult asyncResult)
        {
        }

        public void UiClosed()
        {
            ActionEnabled?.Invoke(false);
        }

        private static IAsyncResult Completed(AsyncCallback asyncCallback, object state)
        {
            var completion = new TaskCompletionSource<object>(state);
            completion.SetResult(null);
            asyncCallback?.Invoke(completion.Task);
            return completion.Task;
        }
    }
}
