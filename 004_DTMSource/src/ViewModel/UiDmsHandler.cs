/*
 * Turns a Begin/End style device-access API into calls on a UI connector that takes
 * string-serialized requests and answers later through a separate response entry point. Each Begin
 * method serializes its arguments and creates a fresh GUID invoke id. It wraps the connector call
 * in an operation whose type parameter fixes the expected result, records that operation in the
 * invoke-id map and starts it. InvokeFdiResponse later looks the id up, removes the entry and
 * completes the operation with an error, typed data or no value. The End methods block on the
 * operation's wait handle until that happens and then read the result. Cancel forwards a pending
 * id to the connector, Dispose fails every pending entry, and the remaining methods relay a dialog
 * to the connector and relay data-change and action requests to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using uDTM.Common;
using uDTM.Core;
using uDTM.Core2;
using uDTM.DataTypes;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFdiDtm.Common;
using uFdiDtm.Common.Utility;
using uFdiDtm.DataContracts;
using uFdiDtm.DataContracts.ActionManagement;
using uFdiDtm.DataContracts.Catalog;
using uFdiDtm.DeviceUI;
using Action = System.Action;

namespace CALVELIX.Ui.ViewModel
{
    /// <summary>
    /// The invoke-id map is the only link between a request sent in a Begin method and the response
    /// that later arrives in InvokeFdiResponse. Every Begin must therefore register its operation
    /// before a response can come back, and every wait in an End method ends only when
    /// InvokeFdiResponse or Dispose completes that entry.
    /// </summary>
    public class UiDmsHandler : IUiDmsHandler, IDisposable
    {
        #region Properties
        
        /// <summary>
        /// Every request goes through this connector. ShowUserDialog additionally checks whether
        /// the same object also implements IUDtmUIConnector.
        /// </summary>
        private IUDtmUIConnector2 _DtmUIConnector;
        private ILogger _Log;
        /// <summary>
        /// Maps a GUID invoke id to its pending operation. Each Begin method adds an entry, and
        /// only InvokeFdiResponse removes one, when a branch matches the response. Cancel leaves
        /// the entry in place.
        /// </summary>
        protected Dictionary<string, IAsyncResult> _InvokeIdMap;
        /// <summary>
        /// Backing delegate for the DataChangeCallback event. It is null while nobody is
        /// subscribed, and InvokeDataChangeCallback checks for that case.
        /// </summary>
        private DataChangeCallback _OnDataChangeCallback;
        /// <summary>
        /// Backing delegate for the HandleActionRequest event. It stays null until the first
        /// handler is added, which InvokeActionRequest checks before raising it.
        /// </summary>
        private HandleActionRequest _OnHandleActionRequest;

        /// <summary>
        /// Explicit add and remove accessors combine handlers into the private delegate, so this
        /// class can raise the event by invoking the field directly.
        /// </summary>
        public event DataChangeCallback DataChangeCallback
        {
            add { _OnDataChangeCallback += value; }
            remove { _OnDataChangeCallback -= value; }
        }

        /// <summary>
        /// Removing a handler that was never added leaves the delegate unchanged, which is standard
        /// delegate subtraction behaviour.
        /// </summary>
        public event HandleActionRequest HandleActionRequest
        {
            add { _OnHandleActionRequest += value; }
            remove { _OnHandleActionRequest -= value; }
        }

        /// <summary>
        /// Read-only view of the connector. Cancel and ShowUserDialog go through this property,
        /// while the Begin lambdas use the field directly.
        /// </summary>
        public IUDtmUIConnector2 DtmUIConnector
        {
            get { return _DtmUIConnector; }
        }

        private object _DtmUiConnectorLock = new object();

        #endregion Properties

        #region Constructor

        /// <summary>
        ///     Contructor
        /// </summary>
        /// <param name="dtmUIConnector">Object for connecting to server</param>
        /// <param name="log">Log</param>
        public UiDmsHandler(IUDtmUIConnector2 dtmUIConnector, ILogger log)
        {
            // The connector is stored without a null check. Cancel guards against a null
            // connector, but the Begin lambdas do not.
            _Log = log;
            _DtmUIConnector = dtmUIConnector;
            // The map starts empty, so InvokeFdiResponse ignores any response that arrives before
            // a Begin method has registered its id.
            _InvokeIdMap = new Dictionary<string, IAsyncResult>();
        }

        #endregion Constructor

        #region Functions

        #region DmsService Function

        /// <summary>
        /// Finds the invoke id under which the given operation was registered, by comparing
        /// operation Ids, and asks the connector to cancel that id. The operation only finishes
        /// when the connector later sends a response for it.
        /// </summary>
        public void Cancel(string instanceId, IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) Cancel");

            // The argument must be a ManualAsyncOperation; for anything else the method logs and
            // returns without contacting the connector.
            var asyncOperation = asyncResult as ManualAsyncOperation;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: CancelBrowse: asyncOperation is null");
                return;
            }

            // The map values are scanned for an operation whose Id equals the argument's Id. When
            // nothing matches, Find returns the default KeyValuePair, whose Key is null, and the
            // check below catches that case.
            var invokeId = _InvokeIdMap.ToList().Find(ar => ar.Value != null && ar.Value is ManualAsyncOperation && (ar.Value as ManualAsyncOperation).Id.Equals(asyncOperation.Id)).Key;
            if (string.IsNullOrEmpty(invokeId))
            {
                _Log.Error("UiDmsHandler :: CancelBrowse: asyncOperation is null");
                return;
            }

            if (DtmUIConnector != null)
            {
                // Only the invoke id goes to the connector. The map entry stays until
                // InvokeFdiResponse receives a response for that id, so a waiting End call stays
                // blocked until then.
                DtmUIConnector.Cancel(invokeId);
            }

            _Log.Info("UiDmsHandler (-) Cancel");
        }

        
        /// <summary>
        /// Starts a browse of one node. The caller later passes the returned operation to
        /// EndBrowse, or to Cancel to abort it.
        /// </summary>
        public IAsyncResult BeginBrowse(string instanceId, EditContextReference editContextReference, NodeSpecifier nodeToBrowse, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginBrowse");
            
            // Both arguments are serialized to strings here, on the calling thread, so the lambda
            // below captures only strings and not the caller's objects.
            var serializedData = DataContractSerializer<NodeSpecifier>.Serialize(nodeToBrowse, null);
            var strEditContextReference = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            // A new GUID string per call keeps invoke ids distinct, which matters because
            // Dictionary.Add throws on a duplicate key.
            var invokeId = Guid.NewGuid().ToString();
            // The lambda sends the request tagged with this invokeId. The generic argument fixes
            // which branch in InvokeFdiResponse will complete it: the one expecting a uDTMList of
            // BrowseResult.
            var asyncOperation = new ManualAsyncOperation<uDTMList<BrowseResult>>((result, cancelToken) =>
            {               
                _DtmUIConnector.Browse(instanceId, invokeId, strEditContextReference, serializedData);                
            }, asyncCallback, asyncState, _Log);

            // The entry is added before Execute. If it were added afterwards, a response arriving
            // before the Add would find no entry in InvokeFdiResponse and be dropped, leaving
            // EndBrowse waiting.
            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginBrowse");
            return asyncOperation;
        }

        /// <summary>
        /// Blocks until the browse started by BeginBrowse is completed, then returns its result
        /// list.
        /// </summary>
        public uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndBrowse");

            // The cast must name exactly the type BeginBrowse created. An IAsyncResult from any
            // other Begin method fails the cast, is logged, and produces null.
            var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<BrowseResult>>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndBrowse: asyncOperation is null");
                return null;
            }

            // WaitOne has no timeout. The call returns only after InvokeFdiResponse, possibly
            // triggered by Dispose, completes the operation or sets its exception.
            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndBrowse");

            return asyncOperation.Result;
        }

        /// <summary>
        /// Asks the connector to create a subscription. The requested update rate is passed as a
        /// plain uint, and only the edit context is serialized.
        /// </summary>
        public IAsyncResult BeginCreateSubscription(string instanceId, EditContextReference editContextReference, uint requestedUpdateRate, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginCreateSubscription");            
            
            var strEditContextReference = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);            

            var invokeId = Guid.NewGuid().ToString();
            // Typed as SubscriptionData, so only a response whose ResponseData is a
            // SubscriptionData completes it with a value.
            var asyncOperation = new ManualAsyncOperation<SubscriptionData>((result, cancelToken) =>
            {
                _DtmUIConnector.CreateSubscription(instanceId, invokeId, strEditContextReference, requestedUpdateRate);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginCreateSubscription");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the subscription created by BeginCreateSubscription and returns the
        /// SubscriptionData delivered in its response.
        /// </summary>
        public SubscriptionData EndCreateSubscription(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndCreateSubscription");

            var asyncOperation = asyncResult as ManualAsyncOperation<SubscriptionData>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndCreateSubscription: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndCreateSubscription");

            return asyncOperation.Result;
        }

        /// <summary>
        /// Deletes a subscription by its serialized id. The operation is non-generic, so in
        /// InvokeFdiResponse it can only be ended by the error branch or by the final untyped
        /// branch.
        /// </summary>
        public IAsyncResult BeginDeleteSubscription(string instanceId, SubscriptionId subscriptionId, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginDeleteSubscription");
 
            var subscripId = DataContractSerializer<SubscriptionId>.Serialize(subscriptionId, null);

            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation((result, cancelToken) =>
            {                
                _DtmUIConnector.DeleteSubscription(instanceId, invokeId, subscripId);
                
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginDeleteSubscription");

            return asyncOperation;
        }

        /// <summary>
        /// Only waits for completion. There is no result to return, and a wrong IAsyncResult type
        /// just logs and returns.
        /// </summary>
        public void EndDeleteSubscription(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndDeleteSubscription");

            var asyncOperation = asyncResult as ManualAsyncOperation;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndDeleteSubscription: asyncOperation is null");
                return;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndDeleteSubscription");
        }

        /// <summary>
        /// Adds monitored items to an existing subscription. The subscription id and the item list
        /// are each serialized separately before being sent.
        /// </summary>
        public IAsyncResult BeginSubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginSubscribe");

            var subscripId = DataContractSerializer<SubscriptionId>.Serialize(subscriptionId, null);
            // The whole item list is serialized in one piece, so the connector receives the entire
            // set in a single request.
            var monitorItems = DataContractSerializer<uDTMList<MonitoredItemSpecifier>>.Serialize(monitoredItemsToAdd, null);
            
            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation<uDTMList<SubscribeResult>>((result, cancelToken) =>
            {                
                _DtmUIConnector.Subscribe(instanceId, invokeId, subscripId, monitorItems, returnInnerErrorInfo);
                
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginSubscribe");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the subscribe request and returns the per-item results carried in the
        /// response.
        /// </summary>
        public uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndSubscribe");

            var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<SubscribeResult>>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndSubscribe: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndSubscribe");
            
            return asyncOperation.Result;
        }

        /// <summary>
        /// Removes the given monitored items from a subscription. Like BeginSubscribe, it sends the
        /// serialized subscription id together with a serialized list.
        /// </summary>
        public IAsyncResult BeginUnsubscribe(string instanceId, SubscriptionId subscriptionId, uDTMList<MonitoredItemId> monitoredItemIds, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginUnsubscribe");

            var subscripId = DataContractSerializer<SubscriptionId>.Serialize(subscriptionId, null);
            var monitorItemIds = DataContractSerializer<uDTMList<MonitoredItemId>>.Serialize(monitoredItemIds, null);
            
            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation<uDTMList<UnsubscribeResult>>((result, cancelToken) =>
            {                
                _DtmUIConnector.Unsubscribe(instanceId, invokeId, subscripId, monitorItemIds);
                
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginUnsubscribe");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the unsubscribe request and returns the uDTMList of UnsubscribeResult that
        /// InvokeFdiResponse stored.
        /// </summary>
        public uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndUnsubscribe");

            var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<UnsubscribeResult>>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndUnsubscribe: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndUnsubscribe");

            return asyncOperation.Result;
        }

        /// <summary>
        /// Reads attributes within an edit context. maxAge and returnInnerErrorInfo are passed to
        /// the connector unchanged, without serialization.
        /// </summary>
        public IAsyncResult BeginRead(string instanceId, EditContextReference editContextReference, uDTMList<ReadSpecifier> attributesToRead, bool returnInnerErrorInfo, uint maxAge, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginRead");

            var strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            var strReadRequest = DataContractSerializer<uDTMList<ReadSpecifier>>.Serialize(attributesToRead, null);
            
            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation<uDTMList<ReadResult>>((result, cancelToken) =>
            {                
                _DtmUIConnector.Read(instanceId, invokeId, strEditContextRef, strReadRequest, returnInnerErrorInfo, maxAge);
                
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginRead");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the read and returns its results. This is null when the IAsyncResult did not
        /// come from BeginRead.
        /// </summary>
        public uDTMList<ReadResult> EndRead(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndRead");

            var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<ReadResult>>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndRead: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndRead");

            return asyncOperation.Result;
        }

        /// <summary>
        /// Writes variables within an edit context. The request list is serialized before the
        /// operation is created, so later changes to the caller's list do not reach the connector.
        /// </summary>
        public IAsyncResult BeginWrite(string instanceId, EditContextReference editContextReference, uDTMList<WriteSpecifier> variablesToWrite, bool returnInnerErrorInfo, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginWrite");

            var strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            var strWriteRequest = DataContractSerializer<uDTMList<WriteSpecifier>>.Serialize(variablesToWrite, null);
            
            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation<uDTMList<WriteResult>>((result, cancelToken) =>
            {
                _DtmUIConnector.Write(instanceId, invokeId, strEditContextRef, strWriteRequest, returnInnerErrorInfo);
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginWrite");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the write and returns the per-variable results delivered by the matching
        /// branch in InvokeFdiResponse.
        /// </summary>
        public uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndWrite");

            var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<WriteResult>>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndWrite: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndWrite");

            return asyncOperation.Result;
        }

        /// <summary>
        /// Releases a lock on one node. The non-generic operation completes through the untyped
        /// branch of InvokeFdiResponse.
        /// </summary>
        public IAsyncResult BeginExitLock(string instanceId, NodeSpecifier node, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginExitLock");

            var nodeSpec = DataContractSerializer<NodeSpecifier>.Serialize(node, null);

            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation((result, cancelToken) =>
            {                
                _DtmUIConnector.ExitLock(instanceId, invokeId, nodeSpec);
                
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginExitLock");

            return asyncOperation;
        }

        /// <summary>
        /// Waits until the exit-lock request is completed. A mismatched IAsyncResult type is logged
        /// and ignored.
        /// </summary>
        public void EndExitLock(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndExitLock");

            var asyncOperation = asyncResult as ManualAsyncOperation;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndExitLock: asyncOperation is null");
                return;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndExitLock");
        }

        /// <summary>
        /// Requests a lock on a node. The node is serialized, while the context string is passed as
        /// given.
        /// </summary>
        public IAsyncResult BeginInitLock(string instanceId, NodeSpecifier node, string context, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginInitLock");

            var nodeSpec = DataContractSerializer<NodeSpecifier>.Serialize(node, null);
            
            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.InitLock(instanceId, invokeId, nodeSpec, context);
                
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginInitLock");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the lock request to complete and returns nothing.
        /// </summary>
        public void EndInitLock(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndInitLock");

            var asyncOperation = asyncResult as ManualAsyncOperation;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndInitLock: AsyncOperation is null");
                return;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndInitLock");
        }

        /// <summary>
        /// Ends direct access for the instance. The invalidateCache flag is passed straight through
        /// to the connector.
        /// </summary>
        public IAsyncResult BeginExitDirectAccess(string instanceId, bool invalidateCache, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginExitDirectAccess");

            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.ExitDirectAccess(instanceId, invokeId, invalidateCache);
                
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginExitDirectAccess");

            return asyncOperation;
        }

        /// <summary>
        /// Waits until the exit-direct-access operation is completed, either by a response or by
        /// Dispose.
        /// </summary>
        public void EndExitDirectAccess(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndExitDirectAccess");

            var asyncOperation = asyncResult as ManualAsyncOperation;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndExitDirectAccess: AsyncOperation is null");
                return;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndExitDirectAccess");
        }

        /// <summary>
        /// Starts direct access with a caller-supplied context string. No arguments are serialized
        /// here.
        /// </summary>
        public IAsyncResult BeginInitDirectAccess(string instanceId, string context, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginInitDirectAccess");

            var invokeId = Guid.NewGuid().ToString();
            var asyncOperation = new ManualAsyncOperation((result, cancelToken) =>
            {
                _DtmUIConnector.InitDirectAccess(instanceId, invokeId, context);
                
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginInitDirectAccess");

            return asyncOperation;        
        }

        /// <summary>
        /// Waits for the init-direct-access request. The non-generic cast matches the operation
        /// created in BeginInitDirectAccess.
        /// </summary>
        public void EndInitDirectAccess(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndInitDirectAccess");

            var asyncOperation = asyncResult as ManualAsyncOperation;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndInitDirectAccess: AsyncOperation is null");
                return;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndInitDirectAccess");
        }

        /// <summary>
        /// Sends raw data to the device. The string-typed operation is completed in
        /// InvokeFdiResponse by response type Transfer rather than by the runtime type of the data.
        /// </summary>
        public IAsyncResult BeginTransfer(string instanceId, string sendData, AsyncCallback callback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginExitDirectAccess");

            var invokeId = Guid.NewGuid().ToString();
            // The result type is string, because InvokeFdiResponse converts the response data with
            // ToString before completing the operation.
            var asyncOperation = new ManualAsyncOperation<string>((result, cancelToken) =>
            {
                _DtmUIConnector.Transfer(instanceId, invokeId, sendData);
                
            }, callback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginExitDirectAccess");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the transfer and returns the response data as a string.
        /// </summary>
        public string EndTransfer(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndTransfer");

            var asyncOperation = asyncResult as ManualAsyncOperation<string>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndTransfer: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndTransfer");

            return asyncOperation.Result;
        }

        
        /// <summary>
        /// Creates an edit context from the given reference. The operation expects an
        /// EditContextReference back in the response data.
        /// </summary>
        public IAsyncResult BeginCreateEditContext(string instanceId, EditContextReference editContextReference, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginCreateEditContext");

            var invokeId = Guid.NewGuid().ToString();
            
            var strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            var asyncOperation = new ManualAsyncOperation<EditContextReference>((result, cancelToken) =>
            {                
                _DtmUIConnector.CreateEditContext(instanceId, invokeId, strEditContextRef);                
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginCreateEditContext");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the edit context creation and returns the reference delivered in the response.
        /// </summary>
        public EditContextReference EndCreateEditContext(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndCreateEditContext");

            var asyncOperation = asyncResult as ManualAsyncOperation<EditContextReference>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndCreateEditContext: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndCreateEditContext");

            return asyncOperation.Result;
        }

        /// <summary>
        /// Closes an edit context. It uses the same EditContextReference-typed operation as
        /// BeginCreateEditContext, so it completes with a value only when ResponseData is an
        /// EditContextReference.
        /// </summary>
        public IAsyncResult BeginCloseEditContext(string instanceId, EditContextReference editContextReference, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginCloseEditContext");

            var invokeId = Guid.NewGuid().ToString();

            var strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            var asyncOperation = new ManualAsyncOperation<EditContextReference>((result, cancelToken) =>
            {
                _DtmUIConnector.CloseEditContext(instanceId, invokeId, strEditContextRef);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginCloseEditContext");

            return asyncOperation;
        }

        /// <summary>
        /// The cast must match the EditContextReference-typed operation created in
        /// BeginCloseEditContext. Any result carried by that operation is not returned.
        /// </summary>
        public void EndCloseEditContext(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndCloseEditContext");

            var asyncOperation = asyncResult as ManualAsyncOperation<EditContextReference>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndCloseEditContext: asyncOperation is null");
                return;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndCloseEditContext");
        }

        /// <summary>
        /// Commits or discards changes in an edit context, depending on applyChanges, and expects a
        /// CommitResult in the response.
        /// </summary>
        public IAsyncResult BeginCommitEditContext(string instanceId, EditContextReference editContextReference, bool applyChanges, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginCommitEditContext");

            var invokeId = Guid.NewGuid().ToString();
                        
            var strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);
            var asyncOperation = new ManualAsyncOperation<CommitResult>((result, cancelToken) =>
            {
                _DtmUIConnector.CommitEditContext(instanceId, invokeId, strEditContextRef, applyChanges);
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();

            _Log.Info("UiDmsHandler (-) BeginCommitEditContext");

            return asyncOperation;
        }

        /// <summary>
        /// Waits for the commit and returns the CommitResult from the response.
        /// </summary>
        public CommitResult EndCommitEditContext(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndCommitEditContext");

            var asyncOperation = asyncResult as ManualAsyncOperation<CommitResult>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndCommitEditContext: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndCommitEditContext");

            return asyncOperation.Result;
        }

        /// <summary>
        /// Invokes an action on a node. Unlike the other connector calls, the invoke id is passed
        /// before the instance id here, and invokeActionId travels as a Guid.
        /// </summary>
        public IAsyncResult BeginInvokeAction(string instanceId, EditContextReference editContextReference, Guid invokeActionId, NodeSpecifier node, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginInvokeAction");

            var invokeId = Guid.NewGuid().ToString();

            var strEditContextRef = DataContractSerializer<EditContextReference>.Serialize(editContextReference, null);            
            var nodeSpecifier = DataContractSerializer<NodeSpecifier>.Serialize(node, null);
            // Typed as DataValue, so the DataValue branch in InvokeFdiResponse completes it when
            // the response carries a DataValue.
            var asyncOperation = new ManualAsyncOperation<DataValue>((result, cancelToken) =>
            {                
                _DtmUIConnector.InvokeAction(invokeId, instanceId, strEditContextRef, invokeActionId, nodeSpecifier);
                
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();
            
            _Log.Info("UiDmsHandler (-) BeginInvokeAction");

            return asyncOperation;        
        }

        /// <summary>
        /// Waits for the action invocation and returns the DataValue from its response.
        /// </summary>
        public DataValue EndInvokeAction(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndInvokeAction");

            var asyncOperation = asyncResult as ManualAsyncOperation<DataValue>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndInvokeAction: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndInvokeAction");

            return asyncOperation.Result;
        }

        /// <summary>
        /// Answers an earlier action request identified by transactionId. The response object is
        /// serialized, and the operation carries no result.
        /// </summary>
        public IAsyncResult BeginSendActionResponse(string instanceId, Guid transactionId, ActionResponseInfo response, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginSendActionResponse");

            var invokeId = Guid.NewGuid().ToString();            
            var strData = DataContractSerializer<ActionResponseInfo>.Serialize(response, null);            
            var asyncOperation = new ManualAsyncOperation((result, cancelToken) =>
            {                
                _DtmUIConnector.SendActionResponse(instanceId, invokeId, transactionId, strData);
                
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();
            
            _Log.Info("UiDmsHandler (-) BeginSendActionResponse");

            return asyncOperation;
        }

        /// <summary>
        /// Waits until the action-response send is completed. There is no value to return.
        /// </summary>
        public void EndSendActionResponse(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndSendActionResponse");

            var asyncOperation = asyncResult as ManualAsyncOperation;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndSendActionResponse: asyncOperation is null");
                return;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();
            
            _Log.Info("UiDmsHandler (-) EndSendActionResponse");
        }

        /// <summary>
        /// Requests a UIP package by uuid, package id and path. These three values and the invoke
        /// id are what the connector call receives.
        /// </summary>
        public IAsyncResult BeginGetUipPackageStream(string instanceId, Guid uuid, string packageId, string packagePath, AsyncCallback asyncCallback, object asyncState)
        {
            _Log.Info("UiDmsHandler (+) BeginGetUipPackageStream");

            var invokeId = Guid.NewGuid().ToString();
            // The response for this operation carries a serialized string, which InvokeFdiResponse
            // deserializes into UipDownloadResult before completing it.
            var asyncOperation = new ManualAsyncOperation<UipDownloadResult>((result, cancelToken) =>
            {                
                _DtmUIConnector.GetUipPackageStream(invokeId, uuid, packageId, packagePath);
                
            }, asyncCallback, asyncState, _Log);

            _InvokeIdMap.Add(invokeId, asyncOperation);
            asyncOperation.Execute();
            
            _Log.Info("UiDmsHandler (-) BeginGetUipPackageStream");

            return asyncOperation;            
        }

        /// <summary>
        /// Waits for the package download and returns the deserialized UipDownloadResult.
        /// </summary>
        public UipDownloadResult EndGetUipPackageStream(IAsyncResult asyncResult)
        {
            _Log.Info("UiDmsHandler (+) EndGetUipPackageStream");

            var asyncOperation = asyncResult as ManualAsyncOperation<UipDownloadResult>;
            if (asyncOperation == null)
            {
                _Log.Error("UiDmsHandler :: EndGetUipPackageStream: asyncOperation is null");
                return null;
            }

            asyncOperation.AsyncWaitHandle.WaitOne();

            _Log.Info("UiDmsHandler (-) EndGetUipPackageStream");

            return asyncOperation.Result;
        }

        #endregion DmsService Function

        #region UIClient Function

        /// <summary>
        /// Shows a message box through the connector and maps the textual answer back to a WPF
        /// MessageBoxResult. An answer that does not parse is treated as Cancel.
        /// </summary>
        public MessageBoxResult ShowUserDialog(string title, string messageBoxText, MessageBoxImage icon, MessageBoxButton buttons)
        {   
            // The message text becomes a single TextLine, and the WPF button and icon values are
            // converted to their FDT counterparts by extension methods.
            var userMessage = new FDTUserMessage
            {
                Title = title,
                TextLine = new List<TextLine> { new TextLine { String = messageBoxText } },
                MessageButtons = buttons.ConvertToFdtMessageButtons(),
                MessageType = icon.ConvertToFdtMessageType(),
                MessageDefault = MessageDefault.AccessDeniedOnWrite,
            };
                        
            // The message is serialized to a string because the connector's ShowUserDialog takes
            // and returns strings.
            var userMessageSerialized = Serializer<FDTUserMessage>.Serialize(userMessage, null, null);
            
            // Only a connector that also implements IUDtmUIConnector can show the dialog.
            // Otherwise the response is empty, which fails to parse below.
            var response = DtmUIConnector is IUDtmUIConnector ? (DtmUIConnector as IUDtmUIConnector).ShowUserDialog(userMessageSerialized) : string.Empty;

            ResultMessage msgResult;
            // Enum.TryParse here is case-sensitive and accepts member names or numbers. For
            // example, "Cancel" parses to ResultMessage.Cancel, while an empty string fails and
            // falls back to Cancel.
            if (!Enum.TryParse(response, out msgResult))
            {
                msgResult = ResultMessage.Cancel;
            }

            return msgResult.ConvertToWinMsgBoxResult();
        }

        #endregion UIClient Function

        #region DynamicUI Callback Function

        /// <summary>
        /// Forwards an action request to the HandleActionRequest subscribers, with this handler as
        /// the sender. Without subscribers it logs and returns.
        /// </summary>
        public void InvokeActionRequest(BuiltinArgs builtinArgs)
        {
            if (_OnHandleActionRequest == null)
            {
                _Log.Error("DeviceUiHost::InvokeActionRequest : _OnHandleActionRequest is NULL.");
                return;
            }

            _OnHandleActionRequest(this, builtinArgs);
        }

        /// <summary>
        /// Forwards data-change notifications for a subscription to the DataChangeCallback
        /// subscribers. When none are attached, the values are logged as undelivered and dropped.
        /// </summary>
        public void InvokeDataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values)
        {
            if (_OnDataChangeCallback == null)
            {
                _Log.Error("DeviceUiHost::InvokeDataChangeCallback : _OnDataChangeCallback is NULL.");
                return;
            }

            _OnDataChangeCallback(subscriptionId, values);
        }

        #endregion DynamicUI Callback Function

        #region Common Function

        /// <summary>
        /// Fails every pending operation so that End calls blocked in WaitOne are released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool isDisposable)
        {
            // With false, nothing is done. Only the public Dispose passes true.
            if (isDisposable)
            {
                if (_InvokeIdMap != null)
                {
                    // ToList takes a snapshot because InvokeFdiResponse removes entries from
                    // _InvokeIdMap. Removing from the dictionary while enumerating it directly
                    // would throw InvalidOperationException.
                    foreach (var item in _InvokeIdMap.ToList())
                    {
                        // A synthesized error response with the pending id is routed through
                        // InvokeFdiResponse, so each entry is removed and its exception is set
                        // exactly as if the connector had reported an error.
                        var response = new FdiResponse
                        {
                            InvokeId = item.Key,
                            IsErrorResponse = true
                        };

                        InvokeFdiResponse(response);
                    }
                }
            }
        }

        /// <summary>
        /// Completes the pending operation registered under response.InvokeId. It removes the map
        /// entry first and then sets an exception, a typed result or plain completion, depending on
        /// the operation's type and the response's content.
        /// </summary>
        public void InvokeFdiResponse(FdiResponse response)
        {
            if (response == null)
            {
                _Log.Error("UiDmsHandler :: OnFdiResponse: response is null");
                return;
            }

            IAsyncResult asyncResult = null;
            // Ids not in the map are ignored without logging. This covers responses that arrive
            // after their entry was already completed or that were never registered.
            if (!_InvokeIdMap.TryGetValue(response.InvokeId, out asyncResult))
            {
                return;
            }
            
            // Errors are checked before any typed branch, so an error response never delivers
            // data. The operation receives the exception built by response.ToException().
            if (asyncResult != null && asyncResult is ManualAsyncOperation && response.IsErrorResponse)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation;

                _InvokeIdMap.Remove(response.InvokeId);

                asyncOperation.SetException(response.ToException());
                return;
            }

            // Each typed branch requires both the operation's exact generic type and a matching
            // ResponseData type. If either differs, the response falls through to the later
            // checks.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<uDTMList<BrowseResult>> && response.ResponseData is uDTMList<BrowseResult>)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<BrowseResult>>;
                var result = response.ResponseData as uDTMList<BrowseResult>;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // Read results are completed only when a read operation meets ResponseData of type
            // uDTMList of ReadResult.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<uDTMList<ReadResult>> && response.ResponseData is uDTMList<ReadResult>)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<ReadResult>>;
                var result = response.ResponseData as uDTMList<ReadResult>;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // Write results follow the same rule: the operation from BeginWrite and a uDTMList of
            // WriteResult in ResponseData.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<uDTMList<WriteResult>> && response.ResponseData is uDTMList<WriteResult>)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<WriteResult>>;
                var result = response.ResponseData as uDTMList<WriteResult>;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // Completes a BeginCreateSubscription operation with the SubscriptionData carried in
            // the response.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<SubscriptionData> && response.ResponseData is SubscriptionData)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<SubscriptionData>;
                var result = response.ResponseData as SubscriptionData;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // Completes a BeginSubscribe operation when the response carries a uDTMList of
            // SubscribeResult.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<uDTMList<SubscribeResult>> && response.ResponseData is uDTMList<SubscribeResult>)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<SubscribeResult>>;
                var result = response.ResponseData as uDTMList<SubscribeResult>;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // Completes a BeginUnsubscribe operation when the response carries a uDTMList of
            // UnsubscribeResult.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<uDTMList<UnsubscribeResult>> && response.ResponseData is uDTMList<UnsubscribeResult>)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<uDTMList<UnsubscribeResult>>;
                var result = response.ResponseData as uDTMList<UnsubscribeResult>;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // Transfer responses are matched by ResponseType instead of data type, and whatever
            // ResponseData holds is handed over as its ToString text.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<string> && response.ResponseType == FdiResponseTypes.Transfer)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<string>;
                
                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete((response.ResponseData).ToString());
                return;
            }

            // Both BeginCreateEditContext and BeginCloseEditContext create
            // EditContextReference-typed operations, so this one branch completes either of them.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<EditContextReference> && response.ResponseData is EditContextReference)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<EditContextReference>;
                var result = response.ResponseData as EditContextReference;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // Completes a commit operation with the CommitResult from the response.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<CommitResult> && response.ResponseData is CommitResult)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<CommitResult>;
                var result = response.ResponseData as CommitResult;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // Completes a BeginInvokeAction operation with the DataValue from the response.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<DataValue> && response.ResponseData is DataValue)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<DataValue>;
                var result = response.ResponseData as DataValue;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // UIP package responses are recognised by ResponseType UIPPackage, and their data is
            // read as serialized text.
            if (asyncResult != null && asyncResult is ManualAsyncOperation<UipDownloadResult> && response.ResponseType == FdiResponseTypes.UIPPackage)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation<UipDownloadResult>;
                
                // Known types are supplied so that the deserializer can rebuild the MemoryStream
                // and UipStyle members inside UipDownloadResult.
                var lstType = new List<Type>{ typeof(UipDownloadResult), typeof(System.IO.MemoryStream), typeof(UipStyle) };
                var result = DataContractSerializer<UipDownloadResult>.Deserialize(response.ResponseData.ToString(), lstType);                
                
                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete(result);
                return;
            }

            // The last branch completes any remaining ManualAsyncOperation without a value. This
            // is the path for the non-generic operations from the delete, lock, direct-access and
            // action-response methods.
            if (asyncResult != null && asyncResult is ManualAsyncOperation)
            {
                var asyncOperation = asyncResult as ManualAsyncOperation;

                _InvokeIdMap.Remove(response.InvokeId);
                asyncOperation.SetComplete();
                return;
            }
        }
        #endregion Common Function

        #endregion Functions
    }
}
