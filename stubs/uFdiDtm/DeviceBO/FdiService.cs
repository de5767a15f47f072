// Stand-in for the maker's uFdiDtm framework (uFdiDtmService and the FDI service it gives), which can't be had: see README.md.
// The FDI server and the device behind it are not rebuilt: the service works on an in-memory device instance loaded from a package
// folder's Package.xml (the one shipped is Data/Package.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using uDTM.Common;
using uDTM.Common.DtmCommunication;
using uDTM.Common.JobManager;
using uDTM.Core;
using uFDI.Infrastructure;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.Common;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.UpDownload;
using uFdiDtm.DeviceBO.DataContracts;
using uFdiDtm.DeviceBO.Interfaces;

namespace uFdiDtm.DeviceBO
{
    public class uFdiDtmService : IDisposable
    {
        private readonly ILogger _Log;
        private FdiService _Service;

        public uFdiDtmService(ILogger logger)
        {
            _Log = logger;
        }

        /// <summary>Gives the FDI service; it holds no package instance until one is loaded.</summary>
        public IFdiService Initialize(IOnlineCommunication onlineCommunication)
        {
            _Service = new FdiService();
            _Log?.Info("uFdiDtmService::Initialize: FDI service ready");
            return _Service;
        }

        public void Uninitialize()
        {
            _Service?.Unload();
            _Service = null;
        }

        public void Dispose()
        {
            Uninitialize();
        }
    }

    /// <summary>
    /// The FDI service over one in-memory device instance, loaded by <see cref="BeginLoadPackageInstance"/>. Every call does its work before its Begin returns
    /// (the callback runs on the caller's thread), except an upload or download that waits for a dialog response.
    /// An edit context made by <see cref="BeginCreateEditContext"/> keeps the values written in it until it is committed; subscriptions hear
    /// the values of their monitored items when they are subscribed and whenever a write, a commit or a transfer changes them.
    /// </summary>
    internal sealed class FdiService : IFdiService
    {
        private readonly object _Lock = new object();
        private DevicePackage _Package;
        private readonly Dictionary<string, string> _Locks = new Dictionary<string, string>();
        private readonly Dictionary<Guid, Transfer> _Transfers = new Dictionary<Guid, Transfer>();
        private readonly Dictionary<string, Dictionary<string, DataValue>> _EditContexts = new Dictionary<string, Dictionary<string, DataValue>>();
        private readonly Dictionary<SubscriptionId, Subscription> _Subscriptions = new Dictionary<SubscriptionId, Subscription>();
        private bool _Connected;
        private bool _Loaded;

        public event HandleUpDownloadDialogRequest OnHandleUpDownloadDialogRequest;

        /// <summary>The package's one action runs at once and asks its UI nothing: the service raises no action request.</summary>
        public event HandleActionRequest OnHandleActionRequest;

        public string InstanceId => _Package?.PackageInfo.InstanceInfo.InstanceId;

        /// <summary>Loads the package file of the folder (Package.xml) into a new device instance, in place of any before it. The stand-in's texts are in one language.</summary>
        public IAsyncResult BeginLoadPackageInstance(string packagePath, int languageId, AsyncCallback callback, object asyncState)
        {
            var operation = new AsyncOperation<PackageInfo>(callback, asyncState);
            PackageInfo packageInfo;
            try
            {
                DevicePackage package = DevicePackage.Load(Path.Combine(packagePath, DevicePackage.FileName));
                lock (_Lock)
                {
                    _Package = package;
                    _Loaded = true;
                    _Connected = false;
                    _Locks.Clear();
                    _EditContexts.Clear();
                    _Subscriptions.Clear();
                    packageInfo = package.PackageInfo;
                }
            }
            catch (Exception ex)
            {
                operation.Fail(ex);
                return operation;
            }

            operation.Complete(packageInfo);
            return operation;
        }

        public PackageInfo EndLoadPackageInstance(IAsyncResult asyncResult)
        {
            return End<PackageInfo>(asyncResult);
        }

        public IAsyncResult BeginRead(string instanceId, EditContextReference editContextReference, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                bool online = IsOnline(editContextReference);
                Dictionary<string, DataValue> changes = Changes(editContextReference);
                return new uDTMList<ReadResult>(attributesToRead.Select(specifier => Read(specifier, online, changes, returnInnerErrorInfo)));
            });
        }

        public uDTMList<ReadResult> EndRead(IAsyncResult asyncResult)
        {
            return End<uDTMList<ReadResult>>(asyncResult);
        }

        public IAsyncResult BeginWrite(string instanceId, EditContextReference editContextReference, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            var written = new List<string>();
            IAsyncResult operation = Run(instanceId, callback, asyncState, () =>
            {
                bool online = IsOnline(editContextReference);
                Dictionary<string, DataValue> changes = Changes(editContextReference);
                StatusCode[] codes = variablesToWrite.Select(specifier => Write(specifier, online, changes, written)).ToArray();
                StatusCode code = codes.FirstOrDefault(status => status != StatusCode.Good);
                return Result(new WriteResult(), code, returnInnerErrorInfo, "Not every value was written.");
            });
            ReportChanges(written);
            return operation;
        }

        public WriteResult EndWrite(IAsyncResult asyncResult)
        {
            return End<WriteResult>(asyncResult);
        }

        public IAsyncResult BeginCreateSubscription(string instanceId, EditContextReference editContextReference, uint requestedUpdateRate, DataChangeCallback dataChangeCallback, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                var subscriptionId = new SubscriptionId { RevisedUpdateRate = requestedUpdateRate };
                _Subscriptions.Add(subscriptionId, new Subscription(editContextReference, IsOnline(editContextReference), dataChangeCallback));
                return new SubscriptionData { SubscriptionId = subscriptionId };
            });
        }

        public SubscriptionData EndCreateSubscription(IAsyncResult asyncResult)
        {
            return End<SubscriptionData>(asyncResult);
        }

        /// <summary>An item is monitored when it reads Good; the callback then hears its value.</summary>
        public IAsyncResult BeginSubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            Subscription subscription = null;
            var values = new uDTMList<ChangeNotificationData>();
            IAsyncResult operation = Run(instanceId, callback, asyncState, () =>
            {
                subscription = FindSubscription(subscriptionId);
                var results = new uDTMList<SubscribeResult>();
                foreach (MonitoredItemSpecifier item in monitoredItemsToAdd)
                {
                    ReadResult read = Read(subscription, item, returnInnerErrorInfo);
                    var result = new SubscribeResult { ResultCode = read.StatusCode };
                    if (read.StatusCode == StatusCode.Good)
                    {
                        result.MonitoredItemId = new MonitoredItemId();
                        subscription.Items.Add(result.MonitoredItemId, item);
                        values.Add(new ChangeNotificationData { ClientHandle = item.ClientHandle, Value = read.Value, StatusCode = read.StatusCode });
                    }

                    results.Add(result);
                }

                return results;
            });

            if (values.Count > 0)
            {
                subscription.Callback(subscriptionId, values);
            }

            return operation;
        }

        public uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult)
        {
            return End<uDTMList<SubscribeResult>>(asyncResult);
        }

        public IAsyncResult BeginUnsubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                Subscription subscription = FindSubscription(subscriptionId);
                return new uDTMList<UnsubscribeResult>(monitoredItemIds.Select(monitoredItemId =>
                    new UnsubscribeResult { ResultCode = monitoredItemId != null && subscription.Items.Remove(monitoredItemId) ? StatusCode.Good : StatusCode.BadNodeInvalid }));
            });
        }

        public uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult)
        {
            return End<uDTMList<UnsubscribeResult>>(asyncResult);
        }

        public IAsyncResult BeginDeleteSubscription(string instanceId, SubscriptionId subscriptionId, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                FindSubscription(subscriptionId);
                return _Subscriptions.Remove(subscriptionId);
            });
        }

        public void EndDeleteSubscription(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public IAsyncResult BeginInitLock(string instanceId, NodeSpecifier node, string context, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                if (_Locks.TryGetValue(node.NodePath, out string owner))
                {
                    throw new FdiAlreadyLockedException(string.Format("{0} is locked by {1}.", node.NodePath, owner));
                }

                _Locks.Add(node.NodePath, context);
                return true;
            });
        }

        public void EndInitLock(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public IAsyncResult BeginExitLock(string instanceId, NodeSpecifier node, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                if (!_Locks.Remove(node.NodePath))
                {
                    throw new FdiInvalidStateException(string.Format("{0} is not locked.", node.NodePath));
                }

                return true;
            });
        }

        public void EndExitLock(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public IAsyncResult BeginCreateEditContext(string instanceId, EditContextReference editContextReference, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                var editContext = new EditContextReference(Guid.NewGuid().ToString(), IsOnline(editContextReference));
                _EditContexts.Add(editContext.Id, new Dictionary<string, DataValue>());
                return editContext;
            });
        }

        public EditContextReference EndCreateEditContext(IAsyncResult asyncResult)
        {
            return End<EditContextReference>(asyncResult);
        }

        /// <summary>Online changes need communication to be applied.</summary>
        public IAsyncResult BeginCommitEditContext(string instanceId, EditContextReference editContextReference, bool applyChanges, AsyncCallback callback, object asyncState)
        {
            var committed = new List<string>();
            IAsyncResult operation = Run(instanceId, callback, asyncState, () =>
            {
                bool online = IsOnline(editContextReference);
                Dictionary<string, DataValue> changes = Changes(editContextReference)
                    ?? throw new FdiInvalidArgumentsException(string.Format("{0} is not an edit context made by CreateEditContext.", editContextReference));
                if (applyChanges && online && changes.Count > 0)
                {
                    CheckConnected();
                }

                if (applyChanges)
                {
                    foreach (KeyValuePair<string, DataValue> change in changes)
                    {
                        if (online)
                        {
                            _Package.Parameters[change.Key].Online = change.Value;
                        }
                        else
                        {
                            _Package.Parameters[change.Key].Offline = change.Value;
                        }
                    }
                }

                committed.AddRange(changes.Keys);
                changes.Clear();
                return new CommitResult();
            });
            ReportChanges(committed);
            return operation;
        }

        public CommitResult EndCommitEditContext(IAsyncResult asyncResult)
        {
            return End<CommitResult>(asyncResult);
        }

        public IAsyncResult BeginUpload(string instanceId, EditContextReference editContextReference, AsyncCallback callback, object asyncState)
        {
            var operation = new AsyncOperation<DmsUploadResult>(callback, asyncState);
            BeginTransfer(instanceId, operation, true, code => operation.Complete(new DmsUploadResult { ResultCode = code }));
            return operation;
        }

        public DmsUploadResult EndUpload(IAsyncResult asyncResult)
        {
            return End<DmsUploadResult>(asyncResult);
        }

        public IAsyncResult BeginDownload(string instanceId, EditContextReference editContextReference, AsyncCallback callback, object asyncState)
        {
            var operation = new AsyncOperation<DmsDownloadResult>(callback, asyncState);
            BeginTransfer(instanceId, operation, false, code => operation.Complete(new DmsDownloadResult { ResultCode = code }));
            return operation;
        }

        public DmsDownloadResult EndDownload(IAsyncResult asyncResult)
        {
            return End<DmsDownloadResult>(asyncResult);
        }

        /// <summary>Answers the dialog request of a transfer; the first answer counts.</summary>
        public void SendUpDownloadDialogResponse(string instanceId, Guid transactionId, DialogResponse dialogResponse)
        {
            Transfer transfer;
            lock (_Lock)
            {
                CheckInstance(instanceId);
                if (!_Transfers.TryGetValue(transactionId, out transfer) || transfer.Response.HasValue)
                {
                    return;
                }

                transfer.Response = dialogResponse;
                if (!transfer.Asked)
                {
                    return;
                }
            }

            Finish(transfer);
        }

        /// <summary>Cancels an upload or download that has not finished; other operations have finished already.</summary>
        public void Cancel(string instanceId, IAsyncResult asyncResult)
        {
            Transfer transfer;
            lock (_Lock)
            {
                CheckInstance(instanceId);
                transfer = _Transfers.Values.FirstOrDefault(candidate => candidate.Operation == asyncResult);
                if (transfer == null)
                {
                    return;
                }

                transfer.Response = DialogResponse.Cancel;
                if (!transfer.Asked)
                {
                    return;
                }
            }

            Finish(transfer);
        }

        public IAsyncResult BeginInvokeAction(string instanceId, EditContextReference editContextReference, Guid invokeActionId, NodeSpecifier node, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                if (!_Package.Actions.TryGetValue(node.NodePath, out string resultPath))
                {
                    throw new FdiInvalidNodeException(string.Format("No action {0}.", node.NodePath));
                }

                CheckConnected();
                DeviceParameter result = _Package.Parameters[resultPath];
                return result.ToValue(result.Online.Value);
            });
        }

        public DataValue EndInvokeAction(IAsyncResult asyncResult)
        {
            return End<DataValue>(asyncResult);
        }

        public IAsyncResult BeginEnableCommunication(string instanceId, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () => _Connected = true);
        }

        public bool EndEnbleCommunication(IAsyncResult asyncResult)
        {
            return End<bool>(asyncResult);
        }

        public IAsyncResult BeginDisableCommunication(string instanceId, DisableReason disableReason, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                _Connected = false;
                return true;
            });
        }

        public bool EndDisableCommunication(IAsyncResult asyncResult)
        {
            return End<bool>(asyncResult);
        }

        public IAsyncResult BeginUnloadPackageInstance(string instanceId, AsyncCallback callback, object asyncState)
        {
            return Run(instanceId, callback, asyncState, () =>
            {
                Unload();
                return true;
            });
        }

        public void EndUnloadPackageInstance(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        internal void Unload()
        {
            lock (_Lock)
            {
                _Loaded = false;
                _Connected = false;
                _Locks.Clear();
                _EditContexts.Clear();
                _Subscriptions.Clear();
            }
        }

        /// <summary>Does the work under the lock and completes the operation with its result or exception before returning it.</summary>
        private AsyncOperation<T> Run<T>(string instanceId, AsyncCallback callback, object asyncState, Func<T> work)
        {
            var operation = new AsyncOperation<T>(callback, asyncState);
            T result;
            try
            {
                lock (_Lock)
                {
                    CheckInstance(instanceId);
                    result = work();
                }
            }
            catch (Exception ex)
            {
                operation.Fail(ex);
                return operation;
            }

            operation.Complete(result);
            return operation;
        }

        private static T End<T>(IAsyncResult asyncResult)
        {
            if (!(asyncResult is AsyncOperation<T> operation))
            {
                throw new ArgumentException("The operation was not begun by this call.", nameof(asyncResult));
            }

            return (T)operation.WaitForResult();
        }

        private void CheckInstance(string instanceId)
        {
            if (!_Loaded || instanceId != InstanceId)
            {
                throw new FdiInvalidArgumentsException(string.Format("No package instance {0}.", instanceId));
            }
        }

        private void CheckConnected()
        {
            if (!_Connected)
            {
                throw new FdiServiceResultException("Communication with the device is not enabled.", null, StatusCode.FDI_ERROR_COMMUNICATION, null);
            }
        }

        private static bool IsOnline(EditContextReference editContextReference)
        {
            if (editContextReference == null)
            {
                throw new FdiInvalidArgumentsException("No edit context.");
            }

            return editContextReference.Online;
        }

        /// <summary>The edit context's changes by node path; none for the offline and online parameters themselves.</summary>
        private Dictionary<string, DataValue> Changes(EditContextReference editContextReference)
        {
            return _EditContexts.TryGetValue(editContextReference.Id, out Dictionary<string, DataValue> changes) ? changes : null;
        }

        private Subscription FindSubscription(SubscriptionId subscriptionId)
        {
            if (subscriptionId == null || !_Subscriptions.TryGetValue(subscriptionId, out Subscription subscription))
            {
                throw new FdiInvalidSubscriptionIdException("Unknown subscription.");
            }

            return subscription;
        }

        private ReadResult Read(Subscription subscription, MonitoredItemSpecifier item, bool returnInnerErrorInfo)
        {
            return Read(new ReadSpecifier(item.Node, item.Attribute), subscription.Online, Changes(subscription.EditContext), returnInnerErrorInfo);
        }

        /// <summary>Tells each subscription what its monitored items on the changed nodes read now.</summary>
        private void ReportChanges(ICollection<string> nodePaths)
        {
            var reports = new List<Action>();
            lock (_Lock)
            {
                foreach (KeyValuePair<SubscriptionId, Subscription> subscription in _Subscriptions)
                {
                    var values = new uDTMList<ChangeNotificationData>(subscription.Value.Items.Values
                        .Where(item => nodePaths.Contains(item.Node.NodePath))
                        .Select(item =>
                        {
                            ReadResult read = Read(subscription.Value, item, false);
                            return new ChangeNotificationData { ClientHandle = item.ClientHandle, Value = read.Value, StatusCode = read.StatusCode };
                        }));
                    if (values.Count > 0)
                    {
                        reports.Add(() => subscription.Value.Callback(subscription.Key, values));
                    }
                }
            }

            reports.ForEach(report => report());
        }

        private ReadResult Read(ReadSpecifier specifier, bool online, Dictionary<string, DataValue> changes, bool returnInnerErrorInfo)
        {
            string path = specifier.Node.NodePath;
            var result = new ReadResult();
            if (_Package.Menus.TryGetValue(path, out string uid))
            {
                return IsValue(specifier.Attribute)
                    ? Result(result, new StringValue(uid))
                    : Result(result, StatusCode.BadAttributeInvalid, returnInnerErrorInfo, "A menu has only its UID.");
            }

            if (!_Package.Parameters.TryGetValue(path, out DeviceParameter parameter))
            {
                return Result(result, StatusCode.BadNodeInvalid, returnInnerErrorInfo, string.Format("No node {0}.", path));
            }

            if (online && !_Connected)
            {
                return Result(result, StatusCode.FDI_ERROR_COMMUNICATION, returnInnerErrorInfo, "Communication with the device is not enabled.");
            }

            DataValue value = changes != null && IsValue(specifier.Attribute) && changes.TryGetValue(path, out DataValue changed)
                ? parameter.ToValue(changed.Value)
                : Attribute(parameter, specifier.Attribute, online);
            return value == null
                ? Result(result, StatusCode.BadAttributeInvalid, returnInnerErrorInfo, string.Format("{0} has no {1}.", path, specifier.Attribute))
                : Result(result, value);
        }

        private static ReadResult Result(ReadResult result, DataValue value)
        {
            result.Value = value;
            result.StatusCode = StatusCode.Good;
            return result;
        }

        private static ReadResult Result(ReadResult result, StatusCode code, bool returnInnerErrorInfo, string message)
        {
            result.StatusCode = code;
            result.InnerErrorInfo = returnInnerErrorInfo ? new InnerErrorInfo { ErrorText = new LocalizedText { Text = message } } : null;
            return result;
        }

        private static WriteResult Result(WriteResult result, StatusCode code, bool returnInnerErrorInfo, string message)
        {
            result.ResultCode = code;
            result.InnerErrorInfo = returnInnerErrorInfo && code != StatusCode.Good ? new InnerErrorInfo { ErrorText = new LocalizedText { Text = message } } : null;
            return result;
        }

        private static bool IsValue(AttributeType attribute)
        {
            return attribute == AttributeType.Value || attribute == AttributeType.VALUE || attribute == AttributeType.DataValue;
        }

        private static DataValue Attribute(DeviceParameter parameter, AttributeType attribute, bool online)
        {
            switch (attribute)
            {
                case AttributeType.Value:
                case AttributeType.VALUE:
                case AttributeType.DataValue:
                    return parameter.ToValue((online ? parameter.Online : parameter.Offline).Value);
                case AttributeType.LABEL_ATTRIBUTE:
                    return new StringValue(parameter.Label);
                case AttributeType.DESCRIPTION_ATTRIBUTE:
                    return new StringValue(parameter.Description);
                case AttributeType.ENGINEERINGUNITS_INFO_ATTRIBUTE:
                    return parameter.Unit == null ? null : new EUInfoValue(parameter.Unit);
                case AttributeType.EnumObject:
                case AttributeType.ITEM_ARRAY_ELEMENT_ARRAY_ATTRIBUTE:
                    return parameter.Enumeration.Count == 0
                        ? null
                        : new ArrayValue<DataValue>(new uDTMList<DataValue>(parameter.Enumeration.Select(entry => (DataValue)new EnumValue(entry))));
                case AttributeType.RANGEDATA_ARRAY_ELEMENT_ARRAY_ATTRIBUTE:
                    return parameter.Range == null ? null : new ArrayValue<DataValue>(new uDTMList<DataValue>(parameter.Range));
                default:
                    return null;
            }
        }

        /// <summary>Writes into the edit context's changes when it has them, else into the values; a value written joins the list.</summary>
        private StatusCode Write(WriteSpecifier specifier, bool online, Dictionary<string, DataValue> changes, List<string> written)
        {
            string path = specifier.Node.NodePath;
            if (_Package.Menus.ContainsKey(path))
            {
                return StatusCode.BadNotWritable;
            }

            if (!_Package.Parameters.TryGetValue(path, out DeviceParameter parameter))
            {
                return StatusCode.BadNodeInvalid;
            }

            if (parameter.ReadOnly)
            {
                return StatusCode.BadNotWritable;
            }

            if (online && !_Connected)
            {
                return StatusCode.FDI_ERROR_COMMUNICATION;
            }

            DataValue value;
            try
            {
                value = parameter.ToValue(specifier.Value?.Value);
                if (!parameter.Accepts(value))
                {
                    return StatusCode.BadOutOfRange;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return StatusCode.BadTypeMismatch;
            }

            if (changes != null)
            {
                changes[path] = value;
            }
            else if (online)
            {
                parameter.Online = value;
            }
            else
            {
                parameter.Offline = value;
            }

            written.Add(path);
            return StatusCode.Good;
        }

        /// <summary>
        /// Raises the transfer's dialog request and finishes the transfer once it is answered: at once when the answer
        /// came during the request, else when it comes. With nobody to ask there is no answer, and the transfer ends as cancelled.
        /// </summary>
        private void BeginTransfer(string instanceId, AsyncOperation operation, bool upload, Action<StatusCode> complete)
        {
            var transfer = new Transfer(operation, upload, complete);
            DialogRequest request;
            lock (_Lock)
            {
                try
                {
                    CheckInstance(instanceId);
                }
                catch (Exception ex)
                {
                    operation.Fail(ex);
                    return;
                }

                if (!_Connected)
                {
                    request = null;
                }
                else
                {
                    int count = _Package.Parameters.Values.Count(parameter => upload || !parameter.ReadOnly);
                    request = upload
                        ? new DialogRequest { DialogType = DialogRequestType.Progress, ProgressInPercent = 0, Message = string.Format("Uploading {0} parameters from the device.", count) }
                        : new DialogRequest { DialogType = DialogRequestType.Question, Message = string.Format("Download {0} parameters into the device?", count) };
                    _Transfers.Add(transfer.Id, transfer);
                }
            }

            if (request == null)
            {
                complete(StatusCode.FDI_ERROR_COMMUNICATION);
                return;
            }

            HandleUpDownloadDialogRequest handler = OnHandleUpDownloadDialogRequest;
            handler?.Invoke(transfer.Id, request);

            lock (_Lock)
            {
                transfer.Asked = true;
                if (handler == null)
                {
                    transfer.Response = DialogResponse.Cancel;
                }

                if (!transfer.Response.HasValue)
                {
                    return;
                }
            }

            Finish(transfer);
        }

        /// <summary>Cancel and Abort end the transfer as cancelled; any other answer carries it out.</summary>
        private void Finish(Transfer transfer)
        {
            StatusCode code;
            var changed = new List<string>();
            lock (_Lock)
            {
                if (!_Transfers.Remove(transfer.Id))
                {
                    return;
                }

                if (transfer.Response == DialogResponse.Cancel || transfer.Response == DialogResponse.Abort)
                {
                    transfer.Operation.Cancel();
                    code = StatusCode.BadRequestCancelledByClient;
                }
                else if (!_Loaded || !_Connected)
                {
                    code = StatusCode.FDI_ERROR_COMMUNICATION;
                }
                else
                {
                    foreach (DeviceParameter parameter in _Package.Parameters.Values)
                    {
                        if (transfer.Upload)
                        {
                            parameter.Offline = parameter.Online;
                        }
                        else if (!parameter.ReadOnly)
                        {
                            parameter.Online = parameter.Offline;
                        }
                    }

                    changed.AddRange(_Package.Parameters.Keys);
                    code = transfer.Upload ? StatusCode.Okay : StatusCode.Success;
                }
            }

            transfer.Complete(code);
            ReportChanges(changed);
        }

        private sealed class Subscription
        {
            public Subscription(EditContextReference editContext, bool online, DataChangeCallback callback)
            {
                EditContext = editContext;
                Online = online;
                Callback = callback;
            }

            public EditContextReference EditContext { get; }

            public bool Online { get; }

            public DataChangeCallback Callback { get; }

            public Dictionary<MonitoredItemId, MonitoredItemSpecifier> Items { get; } = new Dictionary<MonitoredItemId, MonitoredItemSpecifier>();
        }

        private sealed class Transfer
        {
            public Transfer(AsyncOperation operation, bool upload, Action<StatusCode> complete)
            {
                Operation = operation;
                Upload = upload;
                Complete = complete;
            }

            public Guid Id { get; } = Guid.NewGuid();

            public AsyncOperation Operation { get; }

            public bool Upload { get; }

            public Action<StatusCode> Complete { get; }

            /// <summary>True once the dialog request has been raised.</summary>
            public bool Asked { get; set; }

            public DialogResponse? Response { get; set; }
        }
    }
}
