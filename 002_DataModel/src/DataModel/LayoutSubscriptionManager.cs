using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.DataModel
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// This class is the layer between tde device model and the layout update infrastructure.
    /// It mainly manages two tasks 
    /// 1. Manages subscriptions for layout monitoring 
    /// 2. Maintains retry logic when device return bad status code for the first time.
    /// </summary>
    internal sealed class LayoutSubscriptionManager : IAsyncUninitialization
    {
        #region Private data members

        private readonly IDeviceModel _deviceModel;
        private readonly ITrace _trace;
        private readonly Dispatcher _ownerThread;
        /// <summary>
        /// This holds only live handles. Unsubscribe and failed batches remove entries, and
        /// uninitialization waits for it to be empty.
        /// </summary>
        private readonly Dictionary<uint, LayoutSubscription> _layoutSubscriptions;
        private readonly Action<Exception> _initializationCompletionCallback;
        private readonly bool _useOnlineDeviceModel;
        private readonly bool _validateUidInput;
        /// <summary>
        /// This is the rate the server granted when the subscription was created, applied to every
        /// monitored item.
        /// </summary>
        private uint _revisedUpdateRate;
        private Exception _initializationException;
        private bool _uninitializationRequested;
        private Action<Exception> _uninitializationCallback;
        private SubscriptionId _subscriptionId;
        private uint _nextClientHandle;
        /// <summary>
        /// Null when no batch is queued. A non-null list means a handler post is outstanding.
        /// </summary>
        private List<LayoutSubscription> _pendingSubscribeRequests;
        /// <summary>
        /// Null when no batch is queued. A non-null list means a handler post is outstanding.
        /// </summary>
        private List<LayoutSubscription> _pendingUnsubscribeRequests;
        /// <summary>
        /// Null when no item is waiting for retry. The timer tick consumes and clears it.
        /// </summary>
        private List<LayoutSubscription> _subscribeRequestsToRetry;
        private readonly DispatcherTimer _retryTimer;
        /// <summary>
        /// This is the number of retries after the first failed subscribe, not the total number of
        /// attempts.
        /// </summary>
        private const int MaxRetryCount = 10;
        private readonly IUidRendererState _rendererState;
        
        #endregion Private data members

        #region Constructor

        internal LayoutSubscriptionManager(IDeviceModel deviceModel, IUidRendererState rendererState, Action<Exception> completionCallback)
        {
            _rendererState = rendererState;
            _deviceModel = deviceModel;
            _trace = rendererState.Trace;
            _validateUidInput = rendererState.ValidateUidInput;
            _ownerThread = rendererState.Dispatcher;
            // The timer is created on the constructing thread, so its ticks run on that thread's
            // dispatcher.
            _retryTimer = new DispatcherTimer {IsEnabled = false};
            _useOnlineDeviceModel = (rendererState.Context == Context.Online);
            _layoutSubscriptions = new Dictionary<uint, LayoutSubscription>();
            _nextClientHandle = 1;
            _subscriptionId = null; 
            _initializationException = null;
            _uninitializationRequested = false;
            _uninitializationCallback = null;
            _initializationCompletionCallback = completionCallback;

            try 
            {
                // The subscription is requested with update rate 0. The rate the server grants is
                // stored on completion and used for every monitored item. DataChangeCallback
                // receives all layout notifications for this subscription.
                _deviceModel.BeginCreateSubscription(0, DataChangeCallback, OnSubscriptionCreated, null);
            }
            catch (Exception ex) 
            {
                _initializationException = new UiEngineException(UiEngineErrorCode.LayoutSubscriptionFailed, ex);
                TraceError("Failed to create subscription for layout updates. Exception: " + _initializationException);
                // On this path the completion callback runs synchronously inside the constructor,
                // not on a later dispatcher turn.
                _initializationCompletionCallback(_initializationException);    
            }
        }

        #endregion Constructor

        #region Private methods

        /// <summary>
        /// Callback method invoked when create subscription operation compeletes.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnSubscriptionCreated(IAsyncResult asyncResult)
        {
            // All state changes are marshalled to the owner dispatcher, so the fields are only
            // touched from that thread.
            _ownerThread.BeginInvoke(new Action(() => 
            { 
                try 
                {
                    _subscriptionId = _deviceModel.EndCreateSubscription(asyncResult);
                }
                catch (Exception ex) 
                {
                    _initializationException = new UiEngineException(UiEngineErrorCode.LayoutSubscriptionFailed, ex);
                    TraceError("Failed to create subscription for layout updates. Exception: " + ex);
                }

                // If EndCreateSubscription threw, _subscriptionId is still null, so this branch
                // also runs. The exception passed to the callback is then the
                // InvalidLayoutSubscriptionId one.
                if (_subscriptionId == null) 
                {
                    _initializationException = new UiEngineException(UiEngineErrorCode.InvalidLayoutSubscriptionId);
                    TraceError("Invalid subscriptionId received from server for layout updates");
                }
                else 
                {
                    _revisedUpdateRate = _subscriptionId.RevisedUpdateRate;
                }
                // The callback gets null on success and runs once per created manager.
                _initializationCompletionCallback(_initializationException);
            }));
        }

        /// <summary>
        /// Uninitializes the layout subscription manager by cleaning up its resources. Consumers of this
        /// interface must have already called UnSubscribe method for all individual layout subscriptions
        /// before invoking this method. Purpose of this method is to delete subscription from server. 
        /// </summary>
        /// <param name="continuation">
        /// Function object pointer to which this method invokes after completing async uninitialization.
        /// This function is invoked from UI owner thread context.
        /// </param>
        public void Uninitialize(Action<Exception> continuation)
        {
            _uninitializationRequested = true;

            // Note: Subscription may not have been created successfully at all. If so we just continue.
            if (_subscriptionId == null)
            {
                // No server subscription exists, so there is nothing to delete. The continuation
                // runs synchronously on the caller's thread.
                continuation(null);
                return;
            }

            if (_layoutSubscriptions.Count == 0)
            {
                // The continuation runs later on the owner thread, after the server delete
                // completes.
                DeleteSubscription(continuation);
            }
            else
            {
                // Store the callback where it will be applicable automatically once repsective conditions are met.
                _uninitializationCallback = continuation;

                //If retry timer is enabled, clear the subscription list and stop the timer.
                if (_retryTimer.IsEnabled) 
                {
                    // Dropping the queued retries stops new subscribe batches from starting during
                    // teardown.
                    _subscribeRequestsToRetry = null;
                    _retryTimer.Stop();
                    _retryTimer.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Deletes the layout subscription from the device.
        /// </summary>
        /// <param name="continuation">
        /// Function object pointer to which this method invokes after completing deletion of the layout subscription.
        /// This function is invoked from UI owner thread context.
        /// </param>
        private void DeleteSubscription(Action<Exception> continuation)
        {
            // The local copy keeps the id for the delete call after the field is cleared.
            SubscriptionId subscriptionId = _subscriptionId;
            // The field is cleared before the async delete starts. DataChangeCallback then rejects
            // any late notification, and a second Uninitialize returns at once through the null
            // check.
            _subscriptionId = null;

            _deviceModel.BeginDeleteSubscription(subscriptionId, asyncResult =>
            {
                _ownerThread.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        // The continuation runs exactly once, with the exception from
                        // EndDeleteSubscription if there is one.
                        _deviceModel.EndDeleteSubscription(asyncResult);
                        continuation(null);
                    }
                    catch (Exception ex)
                    {
                        TraceError("Failed to delete subscription for layout updates. Exception: " + ex);
                        continuation(ex);
                    }
                }));
            }, null);
        }

        /// <summary>
        /// Queues read request to the deivceModel.
        /// </summary>
        /// <param name="clientHandle">clientHandle of the associated read request.</param>
        public void PostReadRequest(uint clientHandle)
        {
            // The indexer throws KeyNotFoundException for an unknown or already unsubscribed
            // handle. The read is one-shot and its result goes to the same callback as
            // subscription notifications.
            var layoutSubscription = _layoutSubscriptions[clientHandle];
            string nodePath = layoutSubscription.NodePath;
            var id = new NodeSpecifier(nodePath, _useOnlineDeviceModel);
            var readParaments = new uDTMList<ReadSpecifier> { new ReadSpecifier(id, AttributeType.Value) };

            try
            {
                // The subscription object is captured, so the result is delivered even if the
                // handle is unsubscribed before the read completes.
                _deviceModel.BeginRead(readParaments, false, 0, (result) => { OnReadComplete(result, layoutSubscription); }, null);
            }
            catch (Exception ex)
            {
                TraceError("Failed to read layout information for nodepath: '" + nodePath + "'. Exception:" + ex);
                // A failure to start the read is reported synchronously on the caller's thread.
                layoutSubscription.LayoutUpdateCallback(StatusCode.Bad, null);
            }
        }

        /// <summary>
        /// Callback method invoked when read operation compeletes.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnReadComplete(IAsyncResult asyncResult, LayoutSubscription layoutSubscription)
        {
            _ownerThread.BeginInvoke(new Action(() => { OnReadCompleteOnOwnerThread(asyncResult, layoutSubscription); }));
        }

        /// <summary>
        /// Callback method invoked when read operation compeletes.
        /// Current thread context: UI owner thread.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void OnReadCompleteOnOwnerThread(IAsyncResult asyncResult, LayoutSubscription layoutSubscription)
        {
            uDTMList<ReadResult> readResults;

            try
            {
                readResults = _deviceModel.EndRead(asyncResult);
            }
            catch (Exception ex)
            {
                TraceError("Failed to read layout information for nodepath: '" + layoutSubscription.NodePath + "'. Exception:" + ex);
                layoutSubscription.LayoutUpdateCallback(StatusCode.Bad, null);
                return;
            }

            // Exactly one ReadSpecifier was sent, so any other result count is treated as Bad.
            if (readResults == null || readResults.Count != 1)
            {
                TraceError("Invalid read results received for nodepath: '" + layoutSubscription.NodePath);
                layoutSubscription.LayoutUpdateCallback(StatusCode.Bad, null);
                return;
            }
            var result = readResults[0];
            // A non-string, unparsable or non-MenuT payload all come back as null and are reported
            // as Bad.
            var menu = ExtractLayoutInfomration(result.Value);

            if (menu == null)
            {
                layoutSubscription.LayoutUpdateCallback(StatusCode.Bad, null);
                return;
            }
            // The device status is passed through as it is, so a menu can arrive with a non-Good
            // status.
            layoutSubscription.LayoutUpdateCallback(result.StatusCode, menu);
        }


        /// <summary>
        /// Method is invoked by consumers when layout is required for a nodepath. Consumers
        /// will pass a function to be invoked when the layout update is received for the given
        /// nodepath.
        /// There are 2 modes in which consumer will work SubscribeRequest or ReadRequest
        /// </summary>
        /// <param name="nodePath">nodepath for which layout monitoring is to be initiated</param>
        /// <param name="layoutUpdateCallback">callback method to be invoked when layout update is received</param>
        /// <returns>Unique clienthandle used by consumer to identify callbacks for each layout node.</returns>
        internal uint Subscribe(string nodePath, Action<StatusCode, MenuT> layoutUpdateCallback)
        {
            // Handles start at 1. After uint.MaxValue the counter wraps to 0, and Add throws
            // ArgumentException if that handle is still registered.
            uint clientHanlde = _nextClientHandle++;
            var pendingSubscribe = new LayoutSubscription(nodePath, clientHanlde, layoutUpdateCallback);
            _layoutSubscriptions.Add(pendingSubscribe.ClientHandle, pendingSubscribe);
            // The entry is registered right away so Unsubscribe works before the batch is sent.
            // The device request is deferred to the posted handler.
            AddPendingSubscribeItemAndPostSubscribeRequest(pendingSubscribe);

            return clientHanlde;
        }

        /// <summary>
        /// Process the list of pending subscriptions by posting requests to the device model.
        /// </summary>
        private void HandlePendingSubscribeRequests()
        {
            // The batch is swapped out, so Subscribe calls made after this point start a new list
            // and a new dispatcher post instead of changing this batch.
            var inFlightRequests = _pendingSubscribeRequests;
            _pendingSubscribeRequests = null;

            var monitoredItemSpecifiers = new uDTMList<MonitoredItemSpecifier>();
            var subscribedRequests = new List<LayoutSubscription>();
            foreach (var req in inFlightRequests)
            {
                // Items unsubscribed before the batch was sent are skipped. subscribedRequests is
                // kept in the same order as the specifiers because results are matched back by
                // index.
                if (!req.UnsubscribeRequested)
                {
                    var specifier = new MonitoredItemSpecifier(new NodeSpecifier(req.NodePath, _useOnlineDeviceModel),
                                                               AttributeType.Value, req.ClientHandle, _revisedUpdateRate);
                    monitoredItemSpecifiers.Add(specifier);
                    subscribedRequests.Add(req);
                }
            }

            try
            {
                TraceInfo(string.Format("Subscribing for {0} layout items.", monitoredItemSpecifiers.Count));

                _deviceModel.BeginSubscribe(_subscriptionId,
                                            monitoredItemSpecifiers,
                                            false,
                                            result => { OnLayoutSubscribeComplete(result, subscribedRequests); },
                                            null);
            }
            catch (Exception ex)
            {
                TraceError("Failed to subscribe for layout items. Exception:" + ex);
                // Every request of this batch, including any skipped above, is removed and gets a
                // Bad callback.
                foreach (var req in inFlightRequests)
                {
                    _layoutSubscriptions.Remove(req.ClientHandle);
                    req.LayoutUpdateCallback(StatusCode.Bad, null);
                }
            }
        }

        /// <summary>
        /// Process results of subscribe request
        /// </summary>
        private void OnLayoutSubscribeComplete(IAsyncResult result, List<LayoutSubscription> pendingSubscribeRequests)
        {
            // EndSubscribe and all state changes run on the owner thread.
            _ownerThread.BeginInvoke(new Action(() => { OnLayoutSubscribeCompleteOnOwnerThread(result, pendingSubscribeRequests); }));
        }

        /// <summary>
        /// Process results of subscribe request and is executed on the UI Owner Thread 
        /// </summary>
        private void OnLayoutSubscribeCompleteOnOwnerThread(IAsyncResult result, List<LayoutSubscription> pendingSubscribeRequests)
        {
            uDTMList<SubscribeResult> subscribeResults;

            try
            {
                subscribeResults = _deviceModel.EndSubscribe(result);
            }
            catch (Exception ex)
            {
                TraceError("Failed to subscribe for layout items. Exception:" + ex);
                foreach (var req in pendingSubscribeRequests)
                {
                    _layoutSubscriptions.Remove(req.ClientHandle);
                    req.LayoutUpdateCallback(StatusCode.Bad, null);
                }
                // Removing the batch may have emptied the dictionary, so teardown is checked
                // again.
                UninitializeIfRequired();
                return;
            }

            // Results are matched to requests by position, so a count mismatch fails the whole
            // batch.
            if (subscribeResults == null || subscribeResults.Count != pendingSubscribeRequests.Count)
            {
                TraceError("Invalid subscribe results received.");
                foreach (var req in pendingSubscribeRequests)
                {
                    _layoutSubscriptions.Remove(req.ClientHandle);
                    req.LayoutUpdateCallback(StatusCode.Bad, null);
                }
                // Removing the batch may have emptied the dictionary, so teardown is checked
                // again.
                UninitializeIfRequired();
                return;
            }

            for (int ix = 0; ix < pendingSubscribeRequests.Count; ix++)
            {
                var request = pendingSubscribeRequests[ix];
                SubscribeResult subscribeResult = subscribeResults[ix];
                // This is stored even when the result code is bad. A non-null id on a failed item
                // means the device still holds a monitored item, and that item must be
                // unsubscribed before a retry.
                request.MonitoredItemId = subscribeResult.MonitoredItemId;

                if (request.UnsubscribeRequested) 
                {
                    // Unsubscribe requested after issuing a subscribe request. Post it to unsubscribe now.
                    // Note that we do not wait for subscribeResult here and simply post the request
                    // because order of events is guaranteed by the device model. Also this is the situation when
                    // LayoutSubscriptionManager is in the process of uninitializing because all nodes
                    // completed unsubscribe operation. If a node had a pending unsubscribe post to 
                    // unsubscribe here we do not want to block the uniniilization because to block it we 
                    // may have to introduce more state checks etc.
                    AddPendingUnsubscribeItemAndPostUnsubscribeRequest(request);
                    continue;
                }

                // Note: Retried on all error codes mentioned in the second phase see DN82730 for more info.
                switch (subscribeResult.ResultCode)
                {
                    case StatusCode.Good:
                    case StatusCode.GoodLocalOverride:
                    case StatusCode.GoodEdited:
                    case StatusCode.GoodPostActionFailed:
                    case StatusCode.GoodDependentValueChanged:
                        // Good - ~Good cases, only reset the retry count.
                        request.RetryCount = 0;
                        break;

                    default:
                        // RetryCount counts retries, not attempts. With MaxRetryCount 10 there is
                        // one first attempt plus 10 retries, so 11 subscribe calls in total,
                        // before the failure code reaches the consumer.
                        if (request.RetryCount < MaxRetryCount) 
                        {
                            request.RetryCount++;

                            // Log some information about the request to be retried
                            TraceWarning("subscribe for layout nodepath '" + request.NodePath + "' completed with 'Bad_NodeInvalid' status code. Attempting to retry...:" + request.RetryCount);

                            //If the item was subscribed successfully on the deivce, in this case MonitoredItemId 
                            //will not be null, create a pending unsubscribe entry to ensure that the items 
                            //are cleaned up properly on the device.
                            if (request.MonitoredItemId == null)
                            {
                                // After Uninitialize has stored its callback, no retry is queued,
                                // so teardown is not held up by new subscribe batches.
                                if (_uninitializationCallback == null)
                                {
                                    // Add the request to list from where it will be retried for subscribe.
                                    AddItemToSubscribeRetryList(request);
                                }
                            }
                            else
                            {
                                // When this unsubscribe completes, OnLayoutUnsubscribeComplete
                                // moves the item to the retry list because its RetryCount is above
                                // 0.
                                AddPendingUnsubscribeItemAndPostUnsubscribeRequest(request);
                            }

                            // Do not continue to post result to consumer
                            continue;

                        }

                        // Retried but still failed, post the failure to consumer
                        TraceError("Failed for layout nodepath '" + request.NodePath + "' even after" + MaxRetryCount + "' retries.");
                        request.LayoutUpdateCallback(subscribeResult.ResultCode, null);
                        break;
                }
            }

            // If retry is added to the list and no retry is scheduled, start a timer as whole.
            if (_subscribeRequestsToRetry != null) 
            {
                // Every result batch that leaves items in the retry list starts the 500 ms timer.
                PostSubscribeRetryRequest();
            }
        }

        /// <summary>
        /// Uninitializes the manager if the uninitialization was requested and the manager
        /// is ready to be uninitialized. If this method is called from non-owner thread it 
        /// posts the request to uninitialize dataitem to the owner UI thread.
        /// </summary>
        private void UninitializeIfRequired()
        {
            _ownerThread.BeginInvoke(new Action(() =>
            {
                UninitializeIfRequiredOnOwnerThread();
            }));
        }

        /// <summary>
        /// Uninitalizes the layout subscription manager if the uninitalization was requested and the manager
        /// is ready to be uninitialized. Note that this method assumes that current thread context
        /// is owned thread context.
        /// </summary>
        private bool UninitializeIfRequiredOnOwnerThread()
        {
            // If uninitalization is not required do nothing.
            if (_layoutSubscriptions.Count != 0 || _pendingSubscribeRequests != null || _uninitializationCallback == null)
            {
                // The subscription is deleted only when no layout subscription remains, no
                // subscribe batch is queued, and Uninitialize has stored a callback. A queued
                // unsubscribe batch does not block it.
                return false;
            }

            //If retry timer is enabled, clear the subscription list and stop the timer.
            if (_retryTimer.IsEnabled)
            {
                _retryTimer.Stop();
                _retryTimer.IsEnabled = false;
            }
            _subscribeRequestsToRetry = null;
            var uninitializationCallback = _uninitializationCallback;
            // The callback is cleared before the delete so it can run only once.
            _uninitializationCallback = null;
            DeleteSubscription(uninitializationCallback);
            return true;
        }

        /// <summary>
        /// Adds the given layout subscription request to PendingSubscribeRequests list and 
        /// posts a HandlePendingSubscribeRequests request if it is not already done before that.
        /// Note that the posting happens show that all Layout subscription request from the current
        /// transaction can be issued in a batch. We combine all pending requests into one batch.
        /// </summary>
        private void AddPendingSubscribeItemAndPostSubscribeRequest(LayoutSubscription pendingSubscribe)
        {
            // Add pending subscribe item to collection
            if (_pendingSubscribeRequests == null)
            {
                _pendingSubscribeRequests = new List<LayoutSubscription>();
                // Only the first item of a batch posts the handler. Later Subscribe calls in the
                // same dispatcher turn join this list and go out in the same BeginSubscribe.
                _ownerThread.BeginInvoke(new Action(HandlePendingSubscribeRequests)); // Post a request to handle pending subscribe requests
            }
            _pendingSubscribeRequests.Add(pendingSubscribe);
        }

        /// <summary>
        /// Unsubscribe tells the manager to unsubscribe the supplied node as layout changes are no longer
        /// needed for it. 
        /// </summary>
        internal void Unsubscribe(uint clientHandle)
        {
            LayoutSubscription layoutSubscriptionToUnsubscribe;
            if (!_layoutSubscriptions.TryGetValue(clientHandle, out layoutSubscriptionToUnsubscribe))
            {
                return; // Client handle might be invalid or might have alreday unsubscribed.
            }
            // The entry is removed at once, so later notifications and repeated Unsubscribe calls
            // for this handle are ignored.
            _layoutSubscriptions.Remove(clientHandle);

            // A null MonitoredItemId means the subscribe has not completed yet. RetryCount above 0
            // means the item is in the retry cycle. In both cases only the flag is set, and the
            // batch send, subscribe completion, retry tick and unsubscribe completion all check it
            // so they do not resubscribe the item.
            if (layoutSubscriptionToUnsubscribe.MonitoredItemId == null || layoutSubscriptionToUnsubscribe.RetryCount > 0)
            {
                // Means a subscription request is still in progress, set unsubscribe requested flag so that 
                // subscribe request is not posted if it is pending otherwise is posted an unsubscribe is
                // posted for it after subscribe completes.
                layoutSubscriptionToUnsubscribe.UnsubscribeRequested = true;
            }
            else
            {
                // All good; post the unsubcribe request for this item.
                AddPendingUnsubscribeItemAndPostUnsubscribeRequest(layoutSubscriptionToUnsubscribe);
            }
        }

        /// <summary>
        /// Process the list of pending unsubscriptions by posting requests to the device model.
        /// </summary>
        private void HandlePendingUnsubscribeRequests()
        {
            // The batch is swapped out so unsubscribes made while it is in flight form a new
            // batch.
            var inflightRequests = _pendingUnsubscribeRequests;
            _pendingUnsubscribeRequests = null;

            // Create unsubscribe parameters object to post a request for unsubscribe
            var itemsToUnSubscribe = new uDTMList<MonitoredItemId> { };
            itemsToUnSubscribe.AddRange(inflightRequests.Select(req => req.MonitoredItemId));

            try
            {
                TraceInfo(string.Format("Unsubscribing for {0} layout items.", itemsToUnSubscribe.Count));

                // Only the count of unsubscribe results is checked against inflightRequests.
                // Individual bad codes are only logged.
                _deviceModel.BeginUnsubscribe(_subscriptionId, itemsToUnSubscribe, (ar) => { OnLayoutUnsubscribeComplete(ar, inflightRequests); }, null);
            }
            catch (Exception ex)
            {
                TraceError("Failed to unsubscribe for layout items. Exception:" + ex);
                // Nothing much to do, just log the error.
                UninitializeIfRequiredOnOwnerThread();
            }
        }


        /// <summary>
        /// Process results of unsubscribe request
        /// </summary>
        private void OnLayoutUnsubscribeComplete(IAsyncResult result, List<LayoutSubscription> pendingUnsubscribeRequests)
        {
            _ownerThread.BeginInvoke(new Action(() =>
                {
                    uDTMList<UnsubscribeResult> unsubscribeResults = null;
                    try
                    {
                        unsubscribeResults = _deviceModel.EndUnsubscribe(result);
                    }
                    catch (Exception ex)
                    {
                        TraceError("Failed to unsubscribe for layout items. Exception:" + ex);
                    }

                    // Log error if unsubscribe request failed.
                    if (unsubscribeResults == null)
                    {
                        TraceError("Unsubscribe results are null.");
                    }
                    else if (unsubscribeResults.Count != pendingUnsubscribeRequests.Count)
                    {
                        TraceError("Invalid unsubscribe results count recevied. Expected: " + pendingUnsubscribeRequests.Count + " Received: " + unsubscribeResults.Count);
                    }
                    else if (unsubscribeResults.Any(res => res.ResultCode != StatusCode.Good))
                    {
                        TraceError("Unsubscribe returned bad result code.");
                    }

                    //Pending unsubscription has completed so reset monitored Item Id for each item in the list.
                    foreach (var item in pendingUnsubscribeRequests)
                    {
                        // This is cleared whatever outcome was logged above.
                        item.MonitoredItemId = null;
                        // The item is still wanted and is in the retry cycle, so it is
                        // resubscribed now that its device item is gone. This is how a failed
                        // result with a non-null MonitoredItemId gets back to the retry list.
                        if (!item.UnsubscribeRequested && item.RetryCount > 0)
                        {
                            // Pending unsubscription was created when subscription first time returned bad as per new logic 
                            // now we need to add a pending subscribe request for the item so that retry can happen.
                            AddItemToSubscribeRetryList(item);
                        }
                    }

                    // If we reach here after all requests from pending unsubscribe queue have been completed.
                    // Check if the manager is ready to be uninitialized.
                    // The call UninitializeIfRequiredOnOwnerThread() can return false if the uninitialization was not
                    // requested or if there are more pending items in the manager queue.
                    // If we have items to retry, post a new retry request. If retry timer is already running 
                    // we do not need to start it again.
                    if (!UninitializeIfRequiredOnOwnerThread() && _subscribeRequestsToRetry != null && !_retryTimer.IsEnabled)
                    {
                        PostSubscribeRetryRequest();
                    }
                }));
        }

        /// <summary>
        /// Adds the given layout subscription request to PendingUnsubsribeRequests list and 
        /// posts a HandlePendingUnsubscribeRequests request if it is not already done before that.
        /// Note that the posting happens show that all Layout unsubscription request from the current
        /// transaction can be issued in a batch. We combine all pending requests into one batch.
        /// </summary>
        private void AddPendingUnsubscribeItemAndPostUnsubscribeRequest(LayoutSubscription pendingUnsubscribe)
        {
            // Add pending unsubscribe item to collection
            if (_pendingUnsubscribeRequests == null)
            {
                _pendingUnsubscribeRequests = new List<LayoutSubscription>();
                // Only the first item of a batch posts the handler, so unsubscribes made in one
                // dispatcher turn go out together.
                _ownerThread.BeginInvoke(new Action(HandlePendingUnsubscribeRequests)); // Post a request to handle pending unsubscribe requests
            }
            _pendingUnsubscribeRequests.Add(pendingUnsubscribe);
        }

        /// <summary>
        /// Method to retry all subscription requests in the list, it initializes the 
        /// timer and starts it.
        /// </summary>
        private void PostSubscribeRetryRequest()
        {
            // A 500 ms pause separates a failed subscribe batch from its retry.
            _retryTimer.Interval = TimeSpan.FromMilliseconds(500);
            _retryTimer.IsEnabled = true;
            _retryTimer.Tick += OnSubscribeRetryTimerTick;
            _retryTimer.Start();
        }

        /// <summary>
        /// Eventhandler for the RetryTimer. the method initiates
        /// the retry of list of the modes in the SubscriptionRequestsToRetry
        /// and stops the timer from running.
        /// </summary>
        private void OnSubscribeRetryTimerTick(object sender, EventArgs eventArgs)
        {
            //If retry timer is enabled, stop the timer.
            if (_retryTimer.IsEnabled)
            {
                // The timer fires once per started retry and is stopped on the first tick.
                _retryTimer.Stop();
                _retryTimer.IsEnabled = false;
            }

            //If subscription list to retry is empty, return.
            if (_subscribeRequestsToRetry == null)
            {
                return;
            }

            // The list is swapped out before resubmitting. Items that fail again collect in a new
            // list, and every surviving item goes out in one new subscribe batch.
            var subscribeRequestsToRetry = _subscribeRequestsToRetry;
            _subscribeRequestsToRetry = null;
            foreach (var req in subscribeRequestsToRetry)
            {
                if (!req.UnsubscribeRequested)
                {
                    //retry the operation for the list of nodePath
                    AddPendingSubscribeItemAndPostSubscribeRequest(req);
                }
            }
        }

        /// <summary>
        /// Method to keep the track of list of subscription requests to be retires.
        /// </summary>
        private void AddItemToSubscribeRetryList(LayoutSubscription layoutSubscriptionToRetry)
        {
            if (_subscribeRequestsToRetry == null)
            {
                _subscribeRequestsToRetry = new List<LayoutSubscription>();
            }
            _subscribeRequestsToRetry.Add(layoutSubscriptionToRetry);
        }

        /// <summary>
        /// Callback method invoked by server on data change event
        /// </summary>
        /// <param name="subscriptionId">identifies subscription object for which updates are associated</param>
        /// <param name="values">collection of node path and their corresponding values</param>
        private void DataChangeCallback(SubscriptionId subscriptionId, uDTMList<ChangeNotificationData> values)
        {
            _ownerThread.BeginInvoke(new Action(() =>
            {
                // After DeleteSubscription clears _subscriptionId, every late notification ends up
                // here and is dropped.
                if (!Equals(_subscriptionId, subscriptionId))
                {
                    TraceError("SubscriptionId received in DataChangeCallback is either null or invalid.");
                }
                else if (values != null && values.Count > 0)
                {
                    foreach (ChangeNotificationData result in values)
                    {
                        // Effectively ignoring all 'Unknown' clienthandle values received in callbacks.
                        LayoutSubscription layoutSubscription;
                        // Handles already unsubscribed are no longer in the dictionary, so their
                        // notifications are ignored.
                        if (_layoutSubscriptions.TryGetValue(result.ClientHandle, out layoutSubscription))
                        {
                            var menu = ExtractLayoutInfomration(result.Value);

                            // Unlike the read path, an unusable payload in a notification produces
                            // no callback at all.
                            if (menu != null)
                            {
                                layoutSubscription.LayoutUpdateCallback(result.StatusCode, menu);
                            }
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Method to extract layout infomration from data value. It performs the basic checks such as null check
        /// and then passes the string value retrieved to the UidXmlSerializer to deserialize the object and extract
        /// the menu from it.
        /// </summary>
        /// <param name="dataValue">dataValue from the device</param>
        private MenuT ExtractLayoutInfomration(DataValue dataValue)
        {
            // Only string values are accepted. Layout arrives as a serialized UID document.
            if (dataValue == null || dataValue.Value == null || dataValue.DataType != DataType.String)
            {
                TraceError("Invalid layout update received. Reason: layout update is either null or value is not of type string.");
                return null;
            }

            var layoutUpdateString = dataValue.Value as string;
            if (layoutUpdateString == null)
            {
                TraceError("Invalid layout update received. Layout update is not a valid layout xml string.");
                return null;
            }

            // A null deserialization result, or an Item that is not a MenuT, both give null.
            var layoutObject = UidXmlSerializer.Deserialize(_rendererState.DeviceInstanceUiManager.UidSchemaSet, layoutUpdateString, _validateUidInput, _trace);
            if (layoutObject == null)
            {
                return null;
            }

            return layoutObject.Item as MenuT;
        }

        /// <summary>
        /// Posts an Error trace message to the trace object.
        /// </summary>
        private void TraceError(string message)
        {
            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventTypes.Error, string.Empty, message);
            }            
        }

        /// <summary>
        /// Posts an Warning trace message to the trace object.
        /// </summary>
        private void TraceWarning(string message)
        {
            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventTypes.Warning, string.Empty, message);
            }
        }

        /// <summary>
        /// Posts an Information trace message to the trace object.
        /// </summary>
        private void TraceInfo(string message)
        {
            if (_trace != null)
            {
                _trace.TraceEvent(TraceEventTypes.Information, string.Empty, message);
            }                        
        }

        #endregion Private methods

        #region Nested type: LayoutSubscription

        /// <summary>
        /// This holds the per-handle state: node path, consumer callback, device monitored item id,
        /// unsubscribe flag and retry count.
        /// </summary>
        private sealed class LayoutSubscription
        {
            private readonly string _nodePath;
            private readonly uint _clientHandle;
            private readonly Action<StatusCode, MenuT> _layoutUpdateCallback;
            private MonitoredItemId _monitoredItemId;

            public LayoutSubscription(string nodePath, uint clientHandle, Action<StatusCode, MenuT> layoutUpdateCallback)
            {
                _nodePath = nodePath;
                _clientHandle = clientHandle;
                _layoutUpdateCallback = layoutUpdateCallback;
                _monitoredItemId = null;
            }

            public string NodePath
            {
                get { return _nodePath; }
            }

            public uint ClientHandle
            {
                get { return _clientHandle; }
            }

            public MonitoredItemId MonitoredItemId
            {
                get { return _monitoredItemId; }
                set { _monitoredItemId = value; }
            }

            /// <summary>
            /// This is set by Unsubscribe when a subscribe or retry is still in progress for the
            /// handle.
            /// </summary>
            public bool UnsubscribeRequested { get; set; }

            public Action<StatusCode, MenuT> LayoutUpdateCallback
            {
                get { return _layoutUpdateCallback; }
            }

            /// <summary>
            /// 0 means the item is not in the retry cycle. It is reset to 0 on any Good result.
            /// </summary>
            public uint RetryCount { get; set; }
        }

        #endregion Nested type: LayoutSubscription
    }
}
