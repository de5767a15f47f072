namespace Fdi.Ui.DataModel
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    #region using directives.

    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;
    using uFDI.Infrastructure.Datatypes;
    using uFDI.Infrastructure.DeviceAccess;
    using uFDI.Infrastructure.Frame;
    using Fdi.Ui.Common;
    using System.Linq;

    #endregion

    /// <summary>
    /// Stores <see cref="DataItem"/>'s of a particualr layout.
    /// Simplifies the data item acquisition unsubscription (reference counting...) processes
    /// </summary>
    internal sealed class DataItemStore : IAsyncUninitialization
    {
        #region Data types

        /// <summary>
        /// This class holds information related with an unit that was added to the store.
        /// </summary>
        /// <remarks>
        /// Used internally to hold addition information, besides the UnitConfiguration properties,
        /// that is required to allow asynchronous registerUnit and unregisterUnit.
        /// </remarks>
        private class DataItemInfo
        {
            #region Fields

            /// <summary>
            /// One DataItemInfo exists per node path while it is in the store. The path, the handle
            /// and the DataItem are fixed for the object's whole lifetime.
            /// </summary>
            private readonly string _nodePath;
            private readonly uint _clientHandle;
            private readonly DataItem _dataItem;

            #endregion

            #region Constructor

            /// <summary>
            /// Constructor
            /// </summary>
            public DataItemInfo(string nodePath, uint clientHandle, Action<StatusCode> addDataItemCompletionCallback)
            {
                _nodePath = nodePath;
                _clientHandle = clientHandle;
                _dataItem = new DataItem(_nodePath);

                AddDataItemCompletionCallback = addDataItemCompletionCallback;
                RemoveDataItemCompletionCallback = null;
                MonitoredItemId = null;
                SubscribeComplete = false;
                UnsubscribeRequested = false;
            }

            #endregion

            #region Internal properties

            internal string NodePath
            {
                get { return _nodePath; }
            }

            internal uint ClientHandle
            {
                get { return _clientHandle; }
            }

            internal DataItem DataItem
            {
                get { return _dataItem; }
            }

            /// <summary>
            /// Null until the subscribe result arrives. Unsubscribe batches read it, so an item is
            /// queued for unsubscription only after SubscribeComplete is set.
            /// </summary>
            internal MonitoredItemId MonitoredItemId { get; set; }

            internal bool SubscribeComplete { get; set; }

            /// <summary>
            /// Set when the last reference is removed before the subscribe result arrives. The
            /// unsubscribe is then sent after the result instead of at once.
            /// </summary>
            internal bool UnsubscribeRequested { get; set; }

            /// <summary>
            /// Non-null while a subscribe request is outstanding. AddDataItem relies on this to
            /// tell a pending subscription from a finished one.
            /// </summary>
            internal Action<StatusCode> AddDataItemCompletionCallback { get; set; }

            internal Action<StatusCode> RemoveDataItemCompletionCallback { get; set; }

            #endregion
        }

        #endregion

        #region Private fields

        private readonly IDeviceModel _deviceModel;
        private readonly ITrace _trace;
        /// <summary>
        /// Every field is read and written only on this dispatcher. Device model callbacks are
        /// marshalled here with BeginInvoke, so no locking is used.
        /// </summary>
        private readonly Dispatcher _ownerThread;
        private readonly bool _useOnlineDeviceModel;
        private readonly Action<Exception> _initializationCompletionCallback;
        private SubscriptionId _subscriptionId;
        private uint _revisedUpdateRate;
        private uint _nextClientHandle;
        /// <summary>
        /// Passed to every BeginSubscribe call.
        /// </summary>
        private readonly bool _returnInnerErrorInfo; //Configuratino parameter
        private bool _uninitializationRequested;
        private Action<System.Exception> _uninitializationCallback;

        /// <summary>
        /// Both tables always hold the same entries, keyed by handle and by node path. Entries are
        /// added and removed in pairs.
        /// </summary>
        private readonly Dictionary<uint, DataItemInfo> _clientHadleDataItemBuffer;
        private readonly Dictionary<string, DataItemInfo> _nodePathDataItemBuffer;

        /// <summary>
        /// Null means no flush is scheduled. The first add or remove in a dispatcher turn creates
        /// the list and schedules one flush. Later calls in the same turn join that batch.
        /// </summary>
        private List<DataItemInfo> _pendingAddDataItemRequests;
        private List<DataItemInfo> _pendingRemoveDataItemRequests;

        #endregion

        #region Constructor

        //Alternative constructor with updateRate being 0
        internal DataItemStore(IDeviceModel deviceModel, ITrace trace, Dispatcher ownerThread, bool useOnlineDeviceModel, Action<Exception> completionCallback)
            : this(deviceModel, trace, ownerThread, useOnlineDeviceModel, 0, completionCallback)
        {
         
        }

        internal DataItemStore(
            IDeviceModel deviceModel,
            ITrace trace, 
            Dispatcher ownerThread, 
            bool useOnlineDeviceModel,
            uint requestedUpdateRate,
            Action<Exception> completionCallback)
        { 
            _ownerThread = ownerThread;
            _deviceModel = deviceModel;
            _trace = trace;
            _initializationCompletionCallback = completionCallback;
            _useOnlineDeviceModel = useOnlineDeviceModel;
            
            //Configurable (maybe) values
           _returnInnerErrorInfo = true;


            //Initialized as requested.
            _uninitializationRequested = false;
            _uninitializationCallback = null;

            //Initialized to default values
            _nextClientHandle = 1;

            //Init the translation buffers.
            _clientHadleDataItemBuffer = new Dictionary<uint, DataItemInfo>();
            _nodePathDataItemBuffer = new Dictionary<string, DataItemInfo>();

            //Initialize the data item addition buffer
            _pendingAddDataItemRequests = null;
            
            //The callback passed must be working already in a dedicated thread.
            
            try
            {
                // DataChangeCallback may be called from any thread and marshals its work to the
                // owner dispatcher. If the begin call throws, the completion callback runs
                // synchronously, before the constructor returns.
                _deviceModel.BeginCreateSubscription(requestedUpdateRate, DataChangeCallback, OnSubscriptionChannelCreation, null);
            }
            catch(Exception ex)
            {
                //Log.
                TraceWarning("Failed to create subscription for data updates. Exception: " + ex);
                _initializationCompletionCallback(new UiEngineException(UiEngineErrorCode.ParamRegisterFailed, ex));
            }
        }

        private void OnSubscriptionChannelCreation(IAsyncResult result)
        {
            _ownerThread.BeginInvoke(new Action(
                () =>
                {
                    Exception exceptionToReport = null;
                    //EndCreateSuscription
                    try
                    {
                        // On failure _subscriptionId stays null, and the null check below also
                        // reports an error.
                        _subscriptionId = _deviceModel.EndCreateSubscription(result);
                    }
                    catch (Exception ex)
                    {
                        //Log.
                        TraceWarning("Failed to create subscription for data updates. Exception: " + ex);
                        exceptionToReport = new UiEngineException(UiEngineErrorCode.ParamRegisterFailed, ex);
                    }

                    if (_subscriptionId == null)
                    {
                        //Log.
                        TraceWarning("Invalid subscriptionId received from server for data updates");
                        exceptionToReport = new UiEngineException(UiEngineErrorCode.InvalidSubscriptionId);
                    }

                    if (exceptionToReport != null)
                    {
                        _initializationCompletionCallback(exceptionToReport);
                    }
                    else
                    {
                        // Stored only on success. Every monitored item subscribed later uses this
                        // rate.
                        _revisedUpdateRate = _subscriptionId.RevisedUpdateRate;
                        _initializationCompletionCallback(null);
                    }
                }));
        }
        #endregion

        #region IAsyncUninitialization Members

        public void Uninitialize(Action<System.Exception> continuation)
        {
            // Set before anything else so data change notifications stop being processed even
            // while items are still being removed.
            _uninitializationRequested = true;

            // No subscription exists yet, so there is nothing to delete on the server.
            if (_subscriptionId == null)
            {
                // not initialized, complete immediately.
                continuation(null);
                return;
            }

            //Subscription was done.
            if (_nodePathDataItemBuffer.Count == 0)
            {
                DeleteSubscription(continuation);
            }
            else
            {
                // Deletion waits until the last item has been unsubscribed.
                // DeleteSubscriptionIfUninitializing picks up this continuation.
                _uninitializationCallback = continuation;
            }
        }

        private void DeleteSubscription(Action<Exception> continuation)
        {
            try
            {
                _deviceModel.BeginDeleteSubscription(_subscriptionId, ar => 
                {
                    _ownerThread.BeginInvoke(new Action(()=>{
                        //Get data from async ar
                        try
                        {
                            _deviceModel.EndDeleteSubscription(ar);
                            continuation(null);
                        }
                        catch (Exception ex)
                        {
                            //Log.
                            TraceWarning("Failed to delete subscription for parameter updates. Exception: " + ex);
                            continuation(ex);
                        }

                        // The tables and subscription id are cleared only after the continuation
                        // has run, whether deletion succeeded or failed.
                        _nodePathDataItemBuffer.Clear();
                        _clientHadleDataItemBuffer.Clear();
                        _subscriptionId = null;
                    }));
                }, null);
            }
            catch (Exception ex)
            {
                //Log.
                TraceWarning("Failed to delete subscription for parameter updates. Exception: " + ex);
                continuation(ex);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds a <see cref="DataItem"/> into this store.
        /// </summary>
        /// <remarks>
        /// If the data item already exists within this store, then 
        /// its reference counting is increased.
        /// </remarks>
        internal uint AddDataItem(string nodePath, Action<StatusCode> completionCallback)
        {
            //Already exists?
            if (_nodePathDataItemBuffer.ContainsKey(nodePath))
            {
                // Every user of a node path shares one DataItem and one client handle. Only the
                // reference count grows.
                var dataItemInfo = _nodePathDataItemBuffer[nodePath];
                
                //Use the backing dataItem's refcount
                dataItemInfo.DataItem.RefCount++;
                
                //Need to execute every continuation
                if (dataItemInfo.AddDataItemCompletionCallback != null) //This implies that  the subscription operation was not completed yet
                {
                    // Combining the delegates gives every caller the same subscribe result, in the
                    // order they were added. When the subscription is already done, Good is still
                    // delivered through BeginInvoke, so the callback never runs inside this call.
                    dataItemInfo.AddDataItemCompletionCallback += completionCallback;
                }
                else
                {
                    //Must call completionCallback wiht a goor statuscode
                    _ownerThread.BeginInvoke(new Action(() => completionCallback(StatusCode.Good)));
                }

                return dataItemInfo.ClientHandle;
            }
            else //(new data item )
            {
                //Create a client handle for the data item
                uint clientHandle = _nextClientHandle++;

                //Store the new dataItem and its completion callback(s)
                var dataItemInfo = new DataItemInfo(nodePath, clientHandle, completionCallback);
                AddDataItemInfo(dataItemInfo);
                               
                //Prepare to batch this request for submission
                if (_pendingAddDataItemRequests == null)
                {
                    // Only the first new item in a dispatcher turn schedules a flush. The flush
                    // runs after the current work, so all items added synchronously share one
                    // BeginSubscribe.
                    _pendingAddDataItemRequests = new List<DataItemInfo>();
                    //Request BeginInvoke on this dedicated thread
                    _ownerThread.BeginInvoke(new Action(HandlePendingAddDataItemRequests));
                }

                _pendingAddDataItemRequests.Add(dataItemInfo);

                //Return the created clienthandle.
                return clientHandle;
            }
        }

        private void HandlePendingAddDataItemRequests()
        {
            //Flush the batched requests.
            var capturedRequests = _pendingAddDataItemRequests; //Captured as a closure.
            if (capturedRequests == null)
            {
                return;
            }
            // Cleared before the call so that items added from completion callbacks start a new
            // batch and do not change this list.
            _pendingAddDataItemRequests = null; //Already processed or discarded.

            //Process the captured batch of requests.
            var monitoredItemSpecifiers = new uDTMList<MonitoredItemSpecifier>();
            //Items removed meanwhile are subscribed too; they are unsubscribed once the results arrive.
            foreach (DataItemInfo info in capturedRequests)
            {
                // Items in the batch keep their list order. Results are later matched to requests
                // by index.
                var monitoredItemSpecifier = new MonitoredItemSpecifier(
                   new NodeSpecifier(info.NodePath, _useOnlineDeviceModel),
                   AttributeType.Value,
                   info.ClientHandle,
                   _revisedUpdateRate);

                monitoredItemSpecifiers.Add(monitoredItemSpecifier);
            }


            try
            {
                TraceInfo(String.Format("Subscribing for {0} data items.", monitoredItemSpecifiers.Count));
                _deviceModel.BeginSubscribe(_subscriptionId, 
                        monitoredItemSpecifiers,
                        _returnInnerErrorInfo,
                        result => OnSubscribeComplete(result, capturedRequests),
                        null);
            }
            catch (Exception )
            {
                //Complete the case at once.
                foreach (DataItemInfo info in capturedRequests)
                {
                    //Remove.
                    RemoveDataItemInfo(info);

                     //Call the continuation.
                    Action<StatusCode> continuationCopy = info.AddDataItemCompletionCallback;
                    // Cleared before invoking, so that a reentrant AddDataItem sees the
                    // subscription as no longer pending.
                    info.AddDataItemCompletionCallback = null;

                    //Invoke the callback indicating failed process
                    continuationCopy(StatusCode.BadUnexpectedError);
                    // The item was never subscribed, so a remove that was deferred while waiting
                    // is finished with Good.
                    CompletePendingRemove(info);
                }
            }
        }

        /// <summary>
        /// The device model may call this on another thread, so handling is moved to the owner
        /// dispatcher.
        /// </summary>
        private void OnSubscribeComplete(IAsyncResult asyncResult, List<DataItemInfo> pendingDataItemRequests)
        {
            _ownerThread.BeginInvoke(new Action(
                () => OnSubscribeCompleteOnDedicatedThread(asyncResult, pendingDataItemRequests)));
        }

        private void OnSubscribeCompleteOnDedicatedThread(IAsyncResult asyncResult, List<DataItemInfo> pendingDataItemRequests)
        {
            uDTMList<SubscribeResult> subscribeResults;
            try
            {
                subscribeResults = _deviceModel.EndSubscribe(asyncResult);
            }
            catch (Exception )
            {
                //Complete the case at once.
                foreach (DataItemInfo info in pendingDataItemRequests)
                {
                    //Remove.
                    RemoveDataItemInfo(info);

                    //Call the continuation.
                    Action<StatusCode> continuationCopy = info.AddDataItemCompletionCallback;
                    info.AddDataItemCompletionCallback = null;

                    //Invoke the callback indicating failed process
                    continuationCopy(StatusCode.BadUnexpectedError);
                    CompletePendingRemove(info);
                }
                return;
            }

            // Results can only be matched to requests by position. A missing or wrong-sized list
            // fails the whole batch, and every item is dropped from the tables.
            if (subscribeResults == null || subscribeResults.Count != pendingDataItemRequests.Count)
            {
                //Complete the case at once.
                foreach (DataItemInfo info in pendingDataItemRequests)
                {
                    //Remove.
                    RemoveDataItemInfo(info);

                    //Call the continuation.
                    Action<StatusCode> continuationCopy = info.AddDataItemCompletionCallback;
                    info.AddDataItemCompletionCallback = null;

                    //Invoke the callback indicating failed process
                    continuationCopy(StatusCode.BadUnexpectedError);
                    CompletePendingRemove(info);
                }
                return;
            }


            //Normal case.
            var dataItemInfosToUnsubscribe = new List<DataItemInfo>();
            // Result i belongs to request i of the same batch.
            for (int iSubscribeResult = 0; iSubscribeResult < pendingDataItemRequests.Count; iSubscribeResult++)
            {
                DataItemInfo info = pendingDataItemRequests[iSubscribeResult];
                SubscribeResult subscribeResult = subscribeResults[iSubscribeResult];
                
                //Fill in the subscription data needed for later use:
                if (!Common.Utilities.StatusCodeExtenssions.IsGood(subscribeResult.ResultCode))
                {//just copy the errorcode 
                    // Only failures are copied. A good result leaves UncertainInitialValue until
                    // the first data change arrives.
                    info.DataItem.StatusCode = subscribeResult.ResultCode;
                }

                // Stored even for a failed result, so a deferred unsubscribe still has an id to
                // send.
                info.MonitoredItemId = subscribeResult.MonitoredItemId;
                info.SubscribeComplete = true;

                //check if the client called RemoveDataItem at any time
                //during the subscription process.
                if (info.UnsubscribeRequested)
                {
                    dataItemInfosToUnsubscribe.Add(info);
                }

                //Call the continuation.
                Action<StatusCode> continuationCopy = info.AddDataItemCompletionCallback;
                // Cleared before invoking. Later AddDataItem calls for this path then complete
                // with Good through BeginInvoke.
                info.AddDataItemCompletionCallback = null;
                continuationCopy(subscribeResult.ResultCode);
            }

            //Complete pending unsubscribe requests.
            foreach (DataItemInfo dataItemInfo in dataItemInfosToUnsubscribe)
            {
                //By this point, the data item was already removed from all tables.
                QueueDataItemToUnsusbcribe(dataItemInfo);
            }
        }

        internal void RemoveDataItem(uint clientHandle, Action<StatusCode> completionCallback)
        {
            // An unknown handle makes the dictionary indexer throw KeyNotFoundException. That
            // includes removing more often than adding.
            var dataItemInfo = _clientHadleDataItemBuffer[clientHandle];
            var dataItem = dataItemInfo.DataItem;

            //Decrement refCount.
            if (--dataItem.RefCount != 0)
            {
                //Nothing to do.. just call the callback.
                completionCallback(StatusCode.Good);
                return;
            }

            // The item leaves both tables at reference count zero, before the server confirms. A
            // new AddDataItem for the same path then creates a fresh item with a new handle.
            _nodePathDataItemBuffer.Remove(dataItemInfo.NodePath);
            _clientHadleDataItemBuffer.Remove(dataItemInfo.ClientHandle);

            dataItemInfo.RemoveDataItemCompletionCallback = completionCallback;
            // The completion callback is not called here. It is called when the subscribe result
            // arrives, or at once if the subscribe fails.
            if (!dataItemInfo.SubscribeComplete)
            {
                dataItemInfo.UnsubscribeRequested = true;
                //  Delay the call to the server until the subscription process completes.
                //  We are still in the UI side, hence, there is no way in which the hand
                //  of the clientHandle value returned to the caller can be used (the caller does not knwo yet
                //  the data item unsubscription process is delayed).
                return;
            }

            //A normal unsubscription can proceed.
            QueueDataItemToUnsusbcribe(dataItemInfo);
        }

        /// <summary>
        /// Callers must have removed the item from both tables and must have a MonitoredItemId from
        /// a completed subscribe.
        /// </summary>
        private void QueueDataItemToUnsusbcribe(DataItemInfo dataItemInfoToUnsubscribe)
        {
            //Prepare to batch this request for submission
            if (_pendingRemoveDataItemRequests == null)
            {
                _pendingRemoveDataItemRequests = new List<DataItemInfo>();
                //Request BeginInvoke on this dedicated thread
                _ownerThread.BeginInvoke(new Action(HandlePendingRemoveDataItemRequests));
            }

            _pendingRemoveDataItemRequests.Add(dataItemInfoToUnsubscribe);
        }

        private void HandlePendingRemoveDataItemRequests()
        {
            //Flush the batched requests.
            var capturedRequests = _pendingRemoveDataItemRequests; //Captured as a closure.
            if (capturedRequests == null)
            {
                return;
            }
            // Cleared before the call so that removals queued from completion callbacks form a new
            // batch.
            _pendingRemoveDataItemRequests = null; //Already processed or discarded.

            //Process the captured batch of requests.
            var monitoredItemIdList = new uDTMList<MonitoredItemId>();
            foreach (DataItemInfo info in capturedRequests)
            {
                monitoredItemIdList.Add(info.MonitoredItemId);
            }
            
            try
            {
                TraceInfo(String.Format("Unsubscribing for {0} data items.", monitoredItemIdList.Count));
                _deviceModel.BeginUnsubscribe(_subscriptionId, 
                        monitoredItemIdList,
                        result => OnUnsubscribeComplete(result, capturedRequests),
                        null);
            }
            catch (Exception )
            {
                //Complete the case at once
                foreach (DataItemInfo info in capturedRequests)
                {
                    //Call the continuation.
                    Action<StatusCode> continuationCopy = info.RemoveDataItemCompletionCallback;
                    info.RemoveDataItemCompletionCallback = null;

                    //Invoke error completion callback
                    continuationCopy(StatusCode.BadUnexpectedError);
                }
                // Failure paths also check for a pending uninitialization, so its continuation is
                // not left waiting forever.
                DeleteSubscriptionIfUninitializing();
            }
        }

        private void OnUnsubscribeComplete(IAsyncResult asyncResult, List<DataItemInfo> pendingRemoveDataItemRequests)
        {
            _ownerThread.BeginInvoke(new Action(
                () => OnUnsubscribeCompleteOnDedicatedThread(asyncResult, pendingRemoveDataItemRequests)));
        }

        private void OnUnsubscribeCompleteOnDedicatedThread(IAsyncResult asyncResult, List<DataItemInfo> pendingRemoveDataItemRequests)
        {
            uDTMList<UnsubscribeResult> unsubscribeResults;
            try
            {
                unsubscribeResults = _deviceModel.EndUnsubscribe(asyncResult);
            }
            catch (Exception )
            {
                 //Complete the case at once
                foreach (DataItemInfo info in pendingRemoveDataItemRequests)
                {
                    //Call the continuation.
                    Action<StatusCode> continuationCopy = info.RemoveDataItemCompletionCallback;
                    info.RemoveDataItemCompletionCallback = null;

                    //Invoke error completion callback
                    continuationCopy(StatusCode.BadUnexpectedError);
                }
                DeleteSubscriptionIfUninitializing();
                return;
            }

            if (unsubscribeResults == null || unsubscribeResults.Count != pendingRemoveDataItemRequests.Count)
            {
                 //Complete the case at once
                foreach (DataItemInfo info in pendingRemoveDataItemRequests)
                {
                    //Call the continuation.
                    Action<StatusCode> continuationCopy = info.RemoveDataItemCompletionCallback;
                    info.RemoveDataItemCompletionCallback = null;

                    //Invoke error completion callback
                    continuationCopy(StatusCode.BadUnexpectedError);
                }
                DeleteSubscriptionIfUninitializing();
                return;
            }


            //Normal case.
            for (int iUnsubscribeResult = 0; iUnsubscribeResult < pendingRemoveDataItemRequests.Count; iUnsubscribeResult++)
            {
                DataItemInfo info = pendingRemoveDataItemRequests[iUnsubscribeResult];
                UnsubscribeResult unsubscribeResult = unsubscribeResults[iUnsubscribeResult];

                //Call the continuation.
                Action<StatusCode> continuationCopy = info.RemoveDataItemCompletionCallback;
                info.RemoveDataItemCompletionCallback = null;

                //Invoke the callback
                continuationCopy(unsubscribeResult.ResultCode);
            }

            DeleteSubscriptionIfUninitializing();

        }
        #endregion

        #region Private methods

        /// <summary>
        /// Adds the <see cref="DataItem"/> to this store.
        /// </summary>
        private void AddDataItemInfo(DataItemInfo dataItemInfo)
        {
            //Add to Nodepath - dataItem
            _nodePathDataItemBuffer.Add(dataItemInfo.NodePath, dataItemInfo);

            //Add to ClientHandle - DataItem 
            _clientHadleDataItemBuffer.Add(dataItemInfo.ClientHandle, dataItemInfo);
        }

        /// <summary>
        /// Tolerates entries that RemoveDataItem has already taken out when its reference count
        /// reached zero.
        /// </summary>
        private void RemoveDataItemInfo(DataItemInfo dataItemInfo)
        {
            // Just remove those entries that are actually there.
            if (_nodePathDataItemBuffer.ContainsKey(dataItemInfo.NodePath))
            {
                _nodePathDataItemBuffer.Remove(dataItemInfo.NodePath);
            }
            if (_clientHadleDataItemBuffer.ContainsKey(dataItemInfo.ClientHandle))
            {
                _clientHadleDataItemBuffer.Remove(dataItemInfo.ClientHandle);
            }
        }

        private static void CompletePendingRemove(DataItemInfo info)
        {
            // Only removes that were deferred while the subscribe was pending have a callback
            // stored here.
            if (info.UnsubscribeRequested && info.RemoveDataItemCompletionCallback != null)
            {
                Action<StatusCode> removeContinuation = info.RemoveDataItemCompletionCallback;
                info.RemoveDataItemCompletionCallback = null;
                removeContinuation(StatusCode.Good);
            }
        }

        private void DeleteSubscriptionIfUninitializing()
        {
            // A pending add batch still has to be subscribed, and its results may queue more
            // unsubscriptions, so deletion waits for it.
            if (_nodePathDataItemBuffer.Count == 0 && _pendingAddDataItemRequests == null && _uninitializationCallback != null)
            {
                var continuation = _uninitializationCallback;
                _uninitializationCallback = null;
                DeleteSubscription(continuation);
            }
        }
        #endregion

        #region Public indexed methods

        /// <summary>
        /// Gets the <see cref="DataItem"/> corresponding to the specified <paramref name="nodePath" />. 
        /// Returns null if the store does not contain an item with the specified node path.
        /// </summary>
        internal DataItem this[string nodePath]
        {

            get
            {
                // Also returns null once the last reference was removed, even while the server
                // unsubscribe is still in flight.
                if (!_nodePathDataItemBuffer.ContainsKey(nodePath))
                {
                    return null;
                }
                return _nodePathDataItemBuffer[nodePath].DataItem;
            }
        }

        #endregion

        #region Private Event Handlers and Related methods

        private void DataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values)
        {
            //Do the actual handling in the UI thread
            _ownerThread.BeginInvoke(new Action(() => 
            {
                // Once DataItemStore is marked for un-initialization, no need 
                // to continue with the callback processing.
                if (_uninitializationRequested)
                {
                    // After Uninitialize, all notifications are dropped, including those for items
                    // that are still subscribed.
                    return;
                }

                if (values == null || values.Count <= 0)
                {
                    //Log
                    TraceWarning("No layout udpates received in DataChaneCallback to process.");
                    return;
                }

                // Update data item information for valid change notifications.
                foreach(var changeNotification in values.Where(item => _clientHadleDataItemBuffer.ContainsKey(item.ClientHandle)))
                {
                    if (_clientHadleDataItemBuffer[changeNotification.ClientHandle].UnsubscribeRequested)
                    {
                        continue;
                    }

                    _clientHadleDataItemBuffer[changeNotification.ClientHandle].DataItem.ValueUpdatedByServer(changeNotification.Value, changeNotification.StatusCode);
                }
            }));
        }

        private void TraceWarning(string message)
        {
            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventTypes.Warning, string.Empty, message);
            }
        }

        private void TraceInfo(string message)
        {
            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventTypes.Information, string.Empty, message);
            }
        }
        #endregion
    }
}
