using System;
using System.Threading.Tasks;
using Fdi.Ui;
using uFDI.Infrastructure.DeviceAccess;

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

        public void InvokeAction(NodeSpecifier node, IPendingAction pendingAction)
        {
            _device.BeginInvokeAction(node, asyncResult =>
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
            }, null);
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
