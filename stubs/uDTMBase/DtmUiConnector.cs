// Stand-in for the maker's uDTMBase framework (the device DTM as the connector of its UI), which can't be had: see README.md.
using System;
using System.Linq;
using uDTM.Core;
using uDTM.Core2;
using uFDI.Infrastructure;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.Common.Utility;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.ActionManagement;
using uFdiDtm.DeviceBO.Interfaces;
using uFdiDtm.DeviceUI;

namespace uDTMBase.DeviceDtm
{
    /// <summary>
    /// The device DTM as the connector of its UI: each request the UI's handler sends is read back with the serializer the handler
    /// wrote it with, run on the DTM's FDI service, and answered under its invoke id through <see cref="IUiDmsHandler.InvokeFdiResponse"/>,
    /// with an error response when the service fails or has no such call. The service answers before its call returns, so every
    /// request is answered before the connector's call returns. Data changes of the subscriptions go back through
    /// <see cref="IUiDmsHandler.InvokeDataChangeCallback"/>, the service's action requests through <see cref="IUiDmsHandler.InvokeActionRequest"/>.
    /// </summary>
    public abstract partial class UDeviceDtm : IUDtmUIConnector2
    {
        private IUiDmsHandler _UiDmsHandler;

        /// <summary>The handler of the DTM's UI, which the UI's start hands to its DTM.</summary>
        public IUiDmsHandler UiDmsHandler
        {
            get
            {
                return _UiDmsHandler;
            }
            set
            {
                _UiDmsHandler = value;
                FdiService.OnHandleActionRequest -= OnHandleActionRequest;
                FdiService.OnHandleActionRequest += OnHandleActionRequest;
            }
        }

        /// <summary>The DTM's FDI service: its business object's.</summary>
        protected abstract IFdiService FdiService { get; }

        /// <summary>Nothing to cancel: every request is answered before its call returns.</summary>
        public void Cancel(string invokeId)
        {
        }

        public void Browse(string instanceId, string invokeId, string editContextReference, string nodeToBrowse) => Refuse(invokeId, "Browse");

        public void CreateSubscription(string instanceId, string invokeId, string editContextReference, uint requestedUpdateRate) =>
            Answer(invokeId, () => FdiService.EndCreateSubscription(FdiService.BeginCreateSubscription(instanceId, Received<EditContextReference>(editContextReference),
                requestedUpdateRate, OnDataChange, null, null)));

        public void DeleteSubscription(string instanceId, string invokeId, string subscriptionId) =>
            Answer(invokeId, () =>
            {
                FdiService.EndDeleteSubscription(FdiService.BeginDeleteSubscription(instanceId, Received<SubscriptionId>(subscriptionId), null, null));
                return null;
            });

        public void Subscribe(string instanceId, string invokeId, string subscriptionId, string monitoredItemsToAdd, bool returnInnerErrorInfo) =>
            Answer(invokeId, () => FdiService.EndSubscribe(FdiService.BeginSubscribe(instanceId, Received<SubscriptionId>(subscriptionId),
                Received<uDTMList<MonitoredItemSpecifier>>(monitoredItemsToAdd), returnInnerErrorInfo, null, null)));

        public void Unsubscribe(string instanceId, string invokeId, string subscriptionId, string monitoredItemIds) =>
            Answer(invokeId, () => FdiService.EndUnsubscribe(FdiService.BeginUnsubscribe(instanceId, Received<SubscriptionId>(subscriptionId),
                Received<uDTMList<MonitoredItemId>>(monitoredItemIds), null, null)));

        public void Read(string instanceId, string invokeId, string editContextReference, string attributesToRead, bool returnInnerErrorInfo, uint maxAge) =>
            Answer(invokeId, () => FdiService.EndRead(FdiService.BeginRead(instanceId, Received<EditContextReference>(editContextReference),
                Received<uDTMList<ReadSpecifier>>(attributesToRead), returnInnerErrorInfo, maxAge, null, null)));

        /// <summary>The UI wants a result for each value: the service writes them one at a time.</summary>
        public void Write(string instanceId, string invokeId, string editContextReference, string variablesToWrite, bool returnInnerErrorInfo) =>
            Answer(invokeId, () =>
            {
                EditContextReference editContext = Received<EditContextReference>(editContextReference);
                return new uDTMList<WriteResult>(Received<uDTMList<WriteSpecifier>>(variablesToWrite).Select(variable =>
                    FdiService.EndWrite(FdiService.BeginWrite(instanceId, editContext, new uDTMList<WriteSpecifier>(variable), returnInnerErrorInfo, null, null))));
            });

        public void InitLock(string instanceId, string invokeId, string node, string context) =>
            Answer(invokeId, () =>
            {
                FdiService.EndInitLock(FdiService.BeginInitLock(instanceId, Received<NodeSpecifier>(node), context, null, null));
                return null;
            });

        public void ExitLock(string instanceId, string invokeId, string node) =>
            Answer(invokeId, () =>
            {
                FdiService.EndExitLock(FdiService.BeginExitLock(instanceId, Received<NodeSpecifier>(node), null, null));
                return null;
            });

        public void InitDirectAccess(string instanceId, string invokeId, string context) => Refuse(invokeId, "InitDirectAccess");

        public void ExitDirectAccess(string instanceId, string invokeId, bool invalidateCache) => Refuse(invokeId, "ExitDirectAccess");

        public void Transfer(string instanceId, string invokeId, string sendData) => Refuse(invokeId, "Transfer");

        public void CreateEditContext(string instanceId, string invokeId, string editContextReference) =>
            Answer(invokeId, () => FdiService.EndCreateEditContext(FdiService.BeginCreateEditContext(instanceId, Received<EditContextReference>(editContextReference), null, null)));

        public void CloseEditContext(string instanceId, string invokeId, string editContextReference) => Refuse(invokeId, "CloseEditContext");

        public void CommitEditContext(string instanceId, string invokeId, string editContextReference, bool applyChanges) =>
            Answer(invokeId, () => FdiService.EndCommitEditContext(FdiService.BeginCommitEditContext(instanceId, Received<EditContextReference>(editContextReference),
                applyChanges, null, null)));

        public void InvokeAction(string invokeId, string instanceId, string editContextReference, Guid invokeActionId, string node) =>
            Answer(invokeId, () => FdiService.EndInvokeAction(FdiService.BeginInvokeAction(instanceId, Received<EditContextReference>(editContextReference),
                invokeActionId, Received<NodeSpecifier>(node), null, null)));

        public void SendActionResponse(string instanceId, string invokeId, Guid transactionId, string response) => Refuse(invokeId, "SendActionResponse");

        public void GetUipPackageStream(string invokeId, Guid uuid, string packageId, string packagePath) => Refuse(invokeId, "GetUipPackageStream");

        /// <summary>Reads a request's argument back with the serializer the handler wrote it with.</summary>
        private static T Received<T>(string serialized)
        {
            return DataContractSerializer<T>.Deserialize(serialized, null);
        }

        /// <summary>Answers the request with what the service gave, or with an error response carrying the failure's message.</summary>
        private void Answer(string invokeId, Func<object> request)
        {
            var response = new FdiResponse { InvokeId = invokeId, ResponseType = FdiResponseTypes.Success };
            try
            {
                response.ResponseData = request();
            }
            catch (Exception ex)
            {
                response.IsErrorResponse = true;
                response.ResponseData = ex.Message;
            }

            _UiDmsHandler.InvokeFdiResponse(response);
        }

        private void Refuse(string invokeId, string request)
        {
            Answer(invokeId, () => throw new FdiNotSupportedException(string.Format("The FDI service has no {0}.", request)));
        }

        private void OnDataChange(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values)
        {
            _UiDmsHandler?.InvokeDataChangeCallback(subscriptionId, values);
        }

        private void OnHandleActionRequest(object sender, BuiltinArgs builtinArgs)
        {
            _UiDmsHandler?.InvokeActionRequest(builtinArgs);
        }
    }
}
