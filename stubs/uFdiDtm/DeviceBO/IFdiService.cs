// Stand-in for the maker's uFdiDtm framework (IFdiService, the FDI server's services to the DTM), which can't be had: see README.md.
using System;
using uDTM.Common.JobManager;
using uDTM.Core;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.Common;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.UpDownload;
using uFdiDtm.DeviceBO.DataContracts;

namespace uFdiDtm.DeviceBO.Interfaces
{
    public enum DisableReason
    {
        End_Session,
    }

    /// <summary>
    /// The FDI server's services for one package instance. Each Begin call returns an <see cref="AsyncOperation{T}"/>;
    /// the matching End call hands back its result or throws the exception it ended with.
    /// </summary>
    public interface IFdiService
    {
        /// <summary>Raised once by an upload or a download, which waits for <see cref="SendUpDownloadDialogResponse"/>.</summary>
        event HandleUpDownloadDialogRequest OnHandleUpDownloadDialogRequest;

        /// <summary>Raised when a running action asks its UI to run a built-in.</summary>
        event HandleActionRequest OnHandleActionRequest;

        IAsyncResult BeginRead(string instanceId, EditContextReference editContextReference, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState);

        uDTMList<ReadResult> EndRead(IAsyncResult asyncResult);

        IAsyncResult BeginWrite(string instanceId, EditContextReference editContextReference, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);

        /// <summary>Good when every value was written, otherwise the status of the first that was not.</summary>
        WriteResult EndWrite(IAsyncResult asyncResult);

        /// <summary>A subscription whose monitored items are read in the edit context; their changes go to the callback.</summary>
        IAsyncResult BeginCreateSubscription(string instanceId, EditContextReference editContextReference, uint requestedUpdateRate, DataChangeCallback dataChangeCallback, AsyncCallback callback, object asyncState);

        SubscriptionData EndCreateSubscription(IAsyncResult asyncResult);

        /// <summary>Adds monitored items; once the subscribe completes, the callback hears the current values of the items added.</summary>
        IAsyncResult BeginSubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState);

        uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult);

        IAsyncResult BeginUnsubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState);

        uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult);

        IAsyncResult BeginDeleteSubscription(string instanceId, SubscriptionId subscriptionId, AsyncCallback callback, object asyncState);

        void EndDeleteSubscription(IAsyncResult asyncResult);

        IAsyncResult BeginInitLock(string instanceId, NodeSpecifier node, string context, AsyncCallback callback, object asyncState);

        void EndInitLock(IAsyncResult asyncResult);

        IAsyncResult BeginExitLock(string instanceId, NodeSpecifier node, AsyncCallback callback, object asyncState);

        void EndExitLock(IAsyncResult asyncResult);

        IAsyncResult BeginCreateEditContext(string instanceId, EditContextReference editContextReference, AsyncCallback callback, object asyncState);

        EditContextReference EndCreateEditContext(IAsyncResult asyncResult);

        /// <summary>Applies the changes of an edit context made by <see cref="BeginCreateEditContext"/> to the values it was made from, or throws them away.</summary>
        IAsyncResult BeginCommitEditContext(string instanceId, EditContextReference editContextReference, bool applyChanges, AsyncCallback callback, object asyncState);

        CommitResult EndCommitEditContext(IAsyncResult asyncResult);

        IAsyncResult BeginUpload(string instanceId, EditContextReference editContextReference, AsyncCallback callback, object asyncState);

        DmsUploadResult EndUpload(IAsyncResult asyncResult);

        IAsyncResult BeginDownload(string instanceId, EditContextReference editContextReference, AsyncCallback callback, object asyncState);

        DmsDownloadResult EndDownload(IAsyncResult asyncResult);

        void SendUpDownloadDialogResponse(string instanceId, Guid transactionId, DialogResponse dialogResponse);

        void Cancel(string instanceId, IAsyncResult asyncResult);

        IAsyncResult BeginInvokeAction(string instanceId, EditContextReference editContextReference, Guid invokeActionId, NodeSpecifier node, AsyncCallback callback, object asyncState);

        DataValue EndInvokeAction(IAsyncResult asyncResult);

        IAsyncResult BeginEnableCommunication(string instanceId, AsyncCallback callback, object asyncState);

        bool EndEnbleCommunication(IAsyncResult asyncResult);

        IAsyncResult BeginDisableCommunication(string instanceId, DisableReason disableReason, AsyncCallback callback, object asyncState);

        bool EndDisableCommunication(IAsyncResult asyncResult);

        /// <summary>Loads the device package found in the package folder into a package instance, with its texts in the given language.</summary>
        IAsyncResult BeginLoadPackageInstance(string packagePath, int languageId, AsyncCallback callback, object asyncState);

        PackageInfo EndLoadPackageInstance(IAsyncResult asyncResult);

        IAsyncResult BeginUnloadPackageInstance(string instanceId, AsyncCallback callback, object asyncState);

        void EndUnloadPackageInstance(IAsyncResult asyncResult);
    }
}
