// Stand-in for the maker's uFdiDtm.DeviceUI framework (the engine's edit context over the DTM UI's handler), which can't be had: see README.md.
using System;
using System.Collections.Generic;
using Fdi.Ui;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.DataContracts;
using uFdiDtm.DeviceUI.Model;

namespace uFdiDtm.DeviceUI.ViewModel
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;

    /// <summary>
    /// The engine's edit context whose device access is the DTM UI's handler: the device model, locks and actions go through
    /// <see cref="IUiDmsHandler"/> for the package instance in the host's edit context. A value written makes a change of that
    /// context; commit and revert commit it. Data changes the handler reports go to the callback of their subscription.
    /// </summary>
    internal sealed class UiDmsEditContext : IEditContext, IDeviceModel, IAccessControl
    {
        private readonly IUiDmsHandler _UiDmsHandler;
        private readonly string _InstanceId;
        private readonly EditContext _EditContext;
        private readonly Dictionary<IAsyncResult, DataChangeCallback> _SubscriptionsBegun = new Dictionary<IAsyncResult, DataChangeCallback>();
        private readonly Dictionary<SubscriptionId, DataChangeCallback> _Subscriptions = new Dictionary<SubscriptionId, DataChangeCallback>();

        public UiDmsEditContext(IUiDmsHandler uiDmsHandler, string instanceId, EditContext editContext)
        {
            _UiDmsHandler = uiDmsHandler;
            _InstanceId = instanceId;
            _EditContext = editContext;
            _UiDmsHandler.DataChangeCallback += OnDataChange;
        }

        public event ActionButtonDelegate ActionEnabled;

        public IAccessControl AccessControl => this;

        public IDeviceModel DeviceModel => this;

        public bool HasChanges => _EditContext.HasChanges;

        private EditContextReference Reference => _EditContext.Reference;

        public void InvokeAction(NodeSpecifier node, IPendingAction pendingAction)
        {
            _UiDmsHandler.BeginInvokeAction(_InstanceId, Reference, Guid.NewGuid(), node, asyncResult =>
            {
                bool succeeded = true;
                try
                {
                    _UiDmsHandler.EndInvokeAction(asyncResult);
                }
                catch (Exception)
                {
                    succeeded = false;
                }

                pendingAction.ActionExecutionFinished(succeeded);
            }, null);
        }

        public IAsyncResult BeginCommit(AsyncCallback asyncCallback, object state) => _UiDmsHandler.BeginCommitEditContext(_InstanceId, Reference, true, asyncCallback, state);

        public void EndCommit(IAsyncResult asyncResult) => EndCommitEditContext(asyncResult);

        public IAsyncResult BeginRevert(AsyncCallback asyncCallback, object state) => _UiDmsHandler.BeginCommitEditContext(_InstanceId, Reference, false, asyncCallback, state);

        public void EndRevert(IAsyncResult asyncResult) => EndCommitEditContext(asyncResult);

        public void UiClosed()
        {
            ActionEnabled?.Invoke(false);
        }

        public IAsyncResult BeginBrowse(NodeSpecifier nodeToBrowse, AsyncCallback callback, object asyncState) =>
            _UiDmsHandler.BeginBrowse(_InstanceId, Reference, nodeToBrowse, callback, asyncState);

        public uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult) => _UiDmsHandler.EndBrowse(asyncResult);

        public void BeginCancelBrowse(IAsyncResult asyncResult) => _UiDmsHandler.Cancel(_InstanceId, asyncResult);

        public IAsyncResult BeginRead(uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState) =>
            _UiDmsHandler.BeginRead(_InstanceId, Reference, attributesToRead, returnInnerErrorInfo, maxAge, callback, asyncState);

        public uDTMList<ReadResult> EndRead(IAsyncResult asyncResult) => _UiDmsHandler.EndRead(asyncResult);

        public void BeginCancelRead(IAsyncResult asyncResult) => _UiDmsHandler.Cancel(_InstanceId, asyncResult);

        public IAsyncResult BeginWrite(uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState) =>
            _UiDmsHandler.BeginWrite(_InstanceId, Reference, variablesToWrite, returnInnerErrorInfo, callback, asyncState);

        /// <summary>A value written into the edit context is a change of it, until it is committed.</summary>
        public uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult)
        {
            uDTMList<WriteResult> results = _UiDmsHandler.EndWrite(asyncResult);
            if (results != null && results.Exists(result => result.ResultCode == StatusCode.Good))
            {
                _EditContext.HasChanges = true;
            }

            return results;
        }

        public void BeginCancelWrite(IAsyncResult asyncResult) => _UiDmsHandler.Cancel(_InstanceId, asyncResult);

        /// <summary>The engine ends the creation later on its dispatcher, so the callback is kept by the time it does.</summary>
        public IAsyncResult BeginCreateSubscription(uint requestedUpdateRate, DataChangeCallback dataChangeCallback, AsyncCallback callback, object asyncState)
        {
            IAsyncResult asyncResult = _UiDmsHandler.BeginCreateSubscription(_InstanceId, Reference, requestedUpdateRate, callback, asyncState);
            lock (_Subscriptions)
            {
                _SubscriptionsBegun.Add(asyncResult, dataChangeCallback);
            }

            return asyncResult;
        }

        public SubscriptionId EndCreateSubscription(IAsyncResult asyncResult)
        {
            DataChangeCallback dataChangeCallback;
            lock (_Subscriptions)
            {
                dataChangeCallback = _SubscriptionsBegun[asyncResult];
                _SubscriptionsBegun.Remove(asyncResult);
            }

            SubscriptionId subscriptionId = _UiDmsHandler.EndCreateSubscription(asyncResult).SubscriptionId;
            lock (_Subscriptions)
            {
                _Subscriptions.Add(subscriptionId, dataChangeCallback);
            }

            return subscriptionId;
        }

        public IAsyncResult BeginSubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState) =>
            _UiDmsHandler.BeginSubscribe(_InstanceId, subscriptionId, monitoredItemsToAdd, returnInnerErrorInfo, callback, asyncState);

        public uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult) => _UiDmsHandler.EndSubscribe(asyncResult);

        public IAsyncResult BeginUnsubscribe(SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState) =>
            _UiDmsHandler.BeginUnsubscribe(_InstanceId, subscriptionId, monitoredItemIds, callback, asyncState);

        public uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult) => _UiDmsHandler.EndUnsubscribe(asyncResult);

        public IAsyncResult BeginDeleteSubscription(SubscriptionId subscriptionId, AsyncCallback callback, object asyncState)
        {
            lock (_Subscriptions)
            {
                _Subscriptions.Remove(subscriptionId);
            }

            return _UiDmsHandler.BeginDeleteSubscription(_InstanceId, subscriptionId, callback, asyncState);
        }

        public void EndDeleteSubscription(IAsyncResult asyncResult) => _UiDmsHandler.EndDeleteSubscription(asyncResult);

        public IAsyncResult BeginInitLock(NodeSpecifier node, string context, AsyncCallback callback, object asyncState) =>
            _UiDmsHandler.BeginInitLock(_InstanceId, node, context, callback, asyncState);

        public void EndInitLock(IAsyncResult asyncResult) => _UiDmsHandler.EndInitLock(asyncResult);

        public IAsyncResult BeginExitLock(NodeSpecifier node, AsyncCallback callback, object asyncState) =>
            _UiDmsHandler.BeginExitLock(_InstanceId, node, callback, asyncState);

        public void EndExitLock(IAsyncResult asyncResult) => _UiDmsHandler.EndExitLock(asyncResult);

        private void EndCommitEditContext(IAsyncResult asyncResult)
        {
            _UiDmsHandler.EndCommitEditContext(asyncResult);
            _EditContext.HasChanges = false;
        }

        private void OnDataChange(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values)
        {
            DataChangeCallback dataChangeCallback;
            lock (_Subscriptions)
            {
                _Subscriptions.TryGetValue(subscriptionId, out dataChangeCallback);
            }

            dataChangeCallback?.Invoke(subscriptionId, values);
        }
    }
}
