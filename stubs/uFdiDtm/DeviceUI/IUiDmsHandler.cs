// Stand-in for the maker's uFdiDtm.DeviceUI framework (the DTM UI's handler contract, which CALVELIX.Ui's UiDmsHandler implements), which can't be had: see README.md.
using System;
using System.Windows;
using uDTM.Core;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.ActionManagement;

namespace uFdiDtm.DeviceUI
{
    /// <summary>
    /// The DTM UI's way to the device management service: each request goes to the frame through the DTM UI connector,
    /// and its answer comes back through <see cref="InvokeFdiResponse"/> under the request's invoke id.
    /// </summary>
    public interface IUiDmsHandler
    {
        MessageBoxResult ShowUserDialog(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons);

        event DataChangeCallback DataChangeCallback;

        event HandleActionRequest HandleActionRequest;

        void Cancel(string instanceId, IAsyncResult asyncResult);

        IAsyncResult BeginBrowse(string instanceId, EditContextReference editContextReference, NodeSpecifier nodeToBrowse, AsyncCallback asyncCallback, object asyncState);

        uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult);

        IAsyncResult BeginCreateSubscription(string instanceId, EditContextReference editContextReference, uint requestedUpdateRate, AsyncCallback asyncCallback, object asyncState);

        SubscriptionData EndCreateSubscription(IAsyncResult asyncResult);

        IAsyncResult BeginDeleteSubscription(string instanceId, SubscriptionId subscriptionId, AsyncCallback asyncCallback, object asyncState);

        void EndDeleteSubscription(IAsyncResult asyncResult);

        IAsyncResult BeginSubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);

        uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult);

        IAsyncResult BeginUnsubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState);

        uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult);

        IAsyncResult BeginRead(string instanceId, EditContextReference editContextReference, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState);

        uDTMList<ReadResult> EndRead(IAsyncResult asyncResult);

        IAsyncResult BeginWrite(string instanceId, EditContextReference editContextReference, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);

        uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult);

        IAsyncResult BeginExitLock(string instanceId, NodeSpecifier node, AsyncCallback callback, object asyncState);

        void EndExitLock(IAsyncResult asyncResult);

        IAsyncResult BeginInitLock(string instanceId, NodeSpecifier node, string context, AsyncCallback callback, object asyncState);

        void EndInitLock(IAsyncResult asyncResult);

        IAsyncResult BeginExitDirectAccess(string instanceId, bool invalidateCache, AsyncCallback callback, object asyncState);

        void EndExitDirectAccess(IAsyncResult asyncResult);

        IAsyncResult BeginInitDirectAccess(string instanceId, string context, AsyncCallback callback, object asyncState);

        void EndInitDirectAccess(IAsyncResult asyncResult);

        IAsyncResult BeginTransfer(string instanceId, string sendData, AsyncCallback callback, object asyncState);

        string EndTransfer(IAsyncResult asyncResult);

        IAsyncResult BeginCreateEditContext(string instanceId, EditContextReference editContextReference, AsyncCallback asyncCallback, object asyncState);

        EditContextReference EndCreateEditContext(IAsyncResult asyncResult);

        IAsyncResult BeginCloseEditContext(string instanceId, EditContextReference editContextReference, AsyncCallback asyncCallback, object asyncState);

        void EndCloseEditContext(IAsyncResult asyncResult);

        IAsyncResult BeginCommitEditContext(string instanceId, EditContextReference editContextReference, bool applyChanges, AsyncCallback asyncCallback, object asyncState);

        CommitResult EndCommitEditContext(IAsyncResult asyncResult);

        IAsyncResult BeginInvokeAction(string instanceId, EditContextReference editContextReference, Guid invokeActionId, NodeSpecifier node, AsyncCallback asyncCallback, object asyncState);

        DataValue EndInvokeAction(IAsyncResult asyncResult);

        IAsyncResult BeginSendActionResponse(string instanceId, Guid transactionId, ActionResponseInfo response, AsyncCallback asyncCallback, object asyncState);

        void EndSendActionResponse(IAsyncResult asyncResult);

        IAsyncResult BeginGetUipPackageStream(string instanceId, Guid uuid, string packageId, string packagePath, AsyncCallback asyncCallback, object asyncState);

        UipDownloadResult EndGetUipPackageStream(IAsyncResult asyncResult);

        void InvokeActionRequest(BuiltinArgs builtinArgs);

        void InvokeDataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values);

        void InvokeFdiResponse(FdiResponse response);
    }
}
