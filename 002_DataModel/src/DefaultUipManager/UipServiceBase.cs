/*
 * Exposes a single shared WCF service object through which a hosting process drives one running
 * UIP, handing each call on to the device model, direct access, access control, window factory,
 * user settings, trace and file import/export objects that the constructor takes from the
 * RunningUip. Nearly every operation is a Begin/End pair: Begin creates a ManualAsyncResult,
 * starts the matching call and returns at once, the callback of that call reports completion or
 * failure, and End blocks on the wait handle before reading Result. Exceptions are turned into
 * typed WCF faults by InvokeFunc, InvokeAction and ToFaultException. Locks, subscriptions, an open
 * direct access and cancellable browse/read/write transactions are recorded under _sync.
 * Uninitialize(continuation) uses those records to undo them one after another on the UIP
 * dispatcher. Work that shows UI, and the cleanup chain, is queued on that dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Threading;
using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using uFDI.Infrastructure;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;
using uFDI.Infrastructure.Frame.AuditTrail;
using uFDI.Infrastructure.Frame.DefaultApplication;
using uFDI.Infrastructure.Frame.ImportExport;
using uFDI.Infrastructure.Datatypes;


namespace Fdi.Ui.DefaultUipManager
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// ServiceHost specific parts of the UipService
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single, 
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false)]
    public abstract class UipServiceBase : IUipServiceContract, IAsyncUninitialization
    {
        /// <summary>
        /// The RunningUip given to the constructor. Every other dependency is read from it once.
        /// Later calls also use it for status, context, invoke id, trace level, culture settings
        /// and error tracing.
        /// </summary>
        private readonly RunningUip _runningUip;
        /// <summary>
        /// Dispatcher of the UIP's UI thread. Dialog creation, completion hops and each step of the
        /// shutdown chain are queued here with BeginInvoke, so they run one at a time on that
        /// thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        private readonly IDeviceWindowFactory _deviceWindowFactory;
        private readonly IDeviceModel _deviceModel;
        private readonly IDirectAccess _directAccess;
        private readonly IAccessControl _accessControl;
        private readonly IUserSettings _userSettings;
        private readonly IOpenDefaultApplication _openDefaultApplication;
        /// <summary>
        /// Returned as this same list instance by GetHostingProperties on every call.
        /// </summary>
        private readonly uDTMList<HostProperty> _hostProperties;
        private readonly ITrace _trace;
        /// <summary>
        /// Owns the file handles for import and export. It is created per service instance and
        /// uninitialized first during shutdown, before any device cleanup runs.
        /// </summary>
        private readonly FileImportExportHandler _fileImportExportHandle;

        /// <summary>
        /// Callback channel to the host. It is set by BeginInitialize and used by
        /// DataChangeNotification to push subscription data; until BeginInitialize has run it is
        /// null.
        /// </summary>
        private IUipServiceCallbackContract _callbackProxy;
        /// <summary>
        /// Subscription ids created through BeginCreateSubscription and not yet deleted.
        /// BeginDeleteSubscription removes an id, and DeleteSubscriptions drains the list at
        /// shutdown; every access holds _sync.
        /// </summary>
        private readonly List<SubscriptionId> _subscriptions = new List<SubscriptionId>();
        /// <summary>
        /// Nodes locked through BeginInitLock. Two entries count as the same lock when NodePath and
        /// UseOnline both match. BeginExitLock removes an entry, and ReleaseLocks drains the list
        /// at shutdown; every access holds _sync.
        /// </summary>
        private readonly List<NodeSpecifier> _locks = new List<NodeSpecifier>();
        /// <summary>
        /// True between a successful EndInitDirectAccess and the next exit request.
        /// ExitDirectAccess reads it at shutdown to decide whether a direct access still has to be
        /// closed.
        /// </summary>
        private bool _pendingDirectAccess;

        /// <summary>
        /// Guards _subscriptions, _locks and _cancellableTransactions, which are touched from WCF
        /// threads, device callbacks and the dispatcher.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Maps the caller's transactionId to the in-flight browse, read or write operation, so the
        /// Cancel methods can find it by id. AddCancellableTransaction adds an entry when the
        /// operation begins and EndCancellableOperation removes it.
        /// </summary>
        private readonly Dictionary<ulong, IAsyncResult> _cancellableTransactions = new Dictionary<ulong, IAsyncResult>();

        /// <summary>
        /// Gets the callback channel to the hosting process for the given operation context.
        /// </summary>
        protected abstract IUipServiceCallbackContract GetCallbackChannel(OperationContext operationContext);

        /// <summary>
        /// Constructor for the service
        /// </summary>
        /// <param name="uipInfo">The UIP info</param>
        protected UipServiceBase(IUipInfo uipInfo)
        {
            // Only a RunningUip carries the dispatcher, manager and startup info that the
            // constructor reads, so any other IUipInfo is refused.
            var runningUip = uipInfo as RunningUip;
            if (runningUip == null)
            {
                // A null argument also lands here, because the 'as' cast yields null.
                throw new ArgumentException("The 'uipInfo' argument must be an object provided by theCreateServiceHost call to the UipServiceHostFactory.");
            }

            // All dependencies are read once here and kept. If RunningUip later hands out
            // different objects, this instance keeps using the ones taken now.
            _runningUip = runningUip;
            _dispatcher = _runningUip.Dispatcher;
            _deviceWindowFactory = _runningUip.UipManager.WindowFactory;
            _userSettings = _runningUip.UipStartupInfo.UserSettings;
            _trace = _runningUip.UipManager.DefaultUipManagerClientSite.Trace;
            _deviceModel = _runningUip.UipStartupInfo.DeviceAccess.DeviceModel;
            _directAccess = _runningUip.UipStartupInfo.DeviceAccess.DirectAccess;
            _accessControl = _runningUip.UipStartupInfo.DeviceAccess.AccessControl;
            _openDefaultApplication = _runningUip.UipManager.DefaultUipManagerClientSite.OpenDefaultApplication;
            _hostProperties = _runningUip.UipStartupInfo.HostProperties;
            // The handler shares the UIP trace, so its errors go to the same sink as this
            // service's own TraceEvent calls.
            _fileImportExportHandle = new FileImportExportHandler(_trace);
       }

        /// <summary>
        /// Called when the uip is doomed, closed, or otherwise shutting down.
        /// </summary>
        public void Uninitialize(Action<Exception> continuation)
        {
            // Shutdown order is: file handler first, then exit direct access, delete subscriptions
            // and release locks, each step starting only when the previous one has finished. Each
            // step traces its own errors and moves on. The exception passed to the file handler
            // callback is not forwarded, so continuation always receives null. The hop through
            // BeginInvoke puts the chain on the UIP dispatcher.
            _fileImportExportHandle.Uninitialize(ex => _dispatcher.BeginInvoke(new Action(() => 
                ExitDirectAccess(() => 
                    DeleteSubscriptions(() => 
                        ReleaseLocks(() => continuation(null))))), null));
        }
        
        /// <summary>
        /// First shutdown step. When no direct access is open it goes straight on. Otherwise it
        /// closes the access with invalidateCache set to true and then continues.
        /// </summary>
        private void ExitDirectAccess(Action continuation)
        {
            if (!_pendingDirectAccess)
            {
                continuation();
                return;
            }

            try
            {
                // The flag is cleared before the asynchronous call, so neither a failing call nor
                // a repeated shutdown tries to exit the same access twice.
                _pendingDirectAccess = false;

                _directAccess.BeginExitDirectAccess(
                    true,
                    ar => _dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            _directAccess.EndExitDirectAccess(ar);
                            continuation();
                        }
                        catch (Exception ex)
                        {
                            // Failures are only traced. The continuation still runs, so the
                            // subscription and lock cleanup that follows is not skipped.
                            TraceEvent(TraceEventTypes.Error, string.Empty, "Error occured while exiting direct access. Exception:" + ex.Message);
                            continuation();
                        }
                    })),
                    null);
            }
            catch (Exception ex)
            {
                // Covers a synchronous throw from BeginExitDirectAccess: the error is traced and
                // the chain continues at once.
                TraceEvent(TraceEventTypes.Error, string.Empty, "Error occured while exiting direct access. Exception:" + ex.Message);
                continuation();
            }
        }

        /// <summary>
        /// Second shutdown step: deletes every recorded subscription one at a time, then continues.
        /// </summary>
        private void DeleteSubscriptions(Action continuation)
        {
            IEnumerator<SubscriptionId> subscriptionsEnumerator;

            lock (_sync)
            {
                // The list is copied and cleared inside the lock. Enumeration then works on a
                // private copy, and a later BeginDeleteSubscription for one of these ids is
                // refused as unknown.
                subscriptionsEnumerator = _subscriptions.ToList().GetEnumerator();
                _subscriptions.Clear();
            }

            DeleteSubscriptions(subscriptionsEnumerator, continuation);
        }

        /// <summary>
        /// Asynchronous loop. Each deletion's completion calls this method again to move to the
        /// next id, and the continuation runs once the enumerator is empty. With ids A and B:
        /// delete A, its callback deletes B, B's callback finds MoveNext false and calls
        /// continuation. With no ids, continuation runs at once.
        /// </summary>
        private void DeleteSubscriptions(IEnumerator<SubscriptionId> subscriptionsEnumerator, Action continuation)
        {
            if (!subscriptionsEnumerator.MoveNext())
            {
                continuation();
            }
            else
            {
                DeleteSubscriptionChannel(
                    subscriptionsEnumerator.Current,
                    () => DeleteSubscriptions(subscriptionsEnumerator, continuation));
            }
        }

        /// <summary>
        /// Deletes one subscription on the device model. It calls the continuation exactly once,
        /// whether the deletion succeeds, fails in the callback or fails synchronously.
        /// </summary>
        private void DeleteSubscriptionChannel(SubscriptionId subscriptionId, Action continuation)
        {
            try
            {
                // The device callback is queued on the dispatcher before EndDeleteSubscription is
                // read, keeping the whole chain on the UI thread.
                _deviceModel.BeginDeleteSubscription(
                    subscriptionId,
                    ar => _dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            try
                            {
                                _deviceModel.EndDeleteSubscription(ar);
                                continuation();
                            }
                            catch (Exception ex)
                            {
                                // A failed deletion is traced and the loop moves on, so one bad
                                // subscription does not stop the cleanup of the others or of the
                                // locks.
                                TraceEvent(TraceEventTypes.Error, string.Empty, "Error occured while deleting subcription channel. Message:" + ex.Message);
                                continuation();
                            }
                        })),
                    null);
            }
            catch (Exception ex)
            {
                TraceEvent(TraceEventTypes.Error, string.Empty, "Error occured while deleting subcription channel. Message:" + ex.Message);
                continuation();
            }
        }

        /// <summary>
        /// Last shutdown step: releases every recorded lock, then runs the final continuation that
        /// finishes Uninitialize.
        /// </summary>
        private void ReleaseLocks(Action continuation)
        {
            IEnumerator<NodeSpecifier> nodeSpecificerEnumerator;

            lock (_sync)
            {
                // Same snapshot-and-clear under the lock as for subscriptions. A later
                // BeginExitLock for one of these nodes fails with FdiInvalidStateException.
                nodeSpecificerEnumerator = _locks.ToList().GetEnumerator();
                _locks.Clear();
            }

            ReleaseLocks(nodeSpecificerEnumerator, continuation);
        }

        /// <summary>
        /// Asynchronous loop over the snapshot, one lock at a time, in the same style as the
        /// subscription loop. The continuation runs when no node is left, or at once if the list
        /// was empty.
        /// </summary>
        private void ReleaseLocks(IEnumerator<NodeSpecifier> nodeSpecificerEnumerator, Action continuation)
        {
            if (!nodeSpecificerEnumerator.MoveNext())
            {
                continuation();
            }
            else
            {
                ReleaseLock(nodeSpecificerEnumerator.Current, () => ReleaseLocks(nodeSpecificerEnumerator, continuation));
            }
        }

        /// <summary>
        /// Releases one lock through access control. It calls the continuation exactly once on
        /// every path.
        /// </summary>
        private void ReleaseLock(NodeSpecifier node, Action continuation)
        {
            try
            {
                // The completion is queued on the dispatcher before EndExitLock is called, so the
                // next lock release starts on the UI thread.
                _accessControl.BeginExitLock(
                    node,
                    ar =>
                        _dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                try
                                {
                                    _accessControl.EndExitLock(ar);
                                    continuation();

                                }
                                catch (Exception ex)
                                {
                                    // A failed release is traced and the loop goes on to the next
                                    // node.
                                    TraceEvent(TraceEventTypes.Error, string.Empty, "Error occured while release lock. Message:" + ex.Message);
                                    continuation();
                                }
                            })),
                    null);
            }
            catch (Exception ex)
            {
                TraceEvent(TraceEventTypes.Error, string.Empty, "Error occured while release lock. Message:" + ex.Message);
                continuation();
            }
        }

        /// <summary>
        /// Called by the UIP after it has been activated.   
        /// </summary>
        /// <param name="asyncCallback">The async callback.</param>
        /// <param name="asyncState">State of the async.</param>
        /// <returns>Return result</returns>
        public IAsyncResult BeginInitialize(AsyncCallback asyncCallback, object asyncState)
        {
            // Must run inside a WCF operation, because the callback channel is taken from
            // OperationContext.Current. The channel is stored for later data-change notifications
            // and handed to the UIP.
            try
            {
                _callbackProxy = GetCallbackChannel(OperationContext.Current);
                _runningUip.HostProcessConnectedToUipService(_callbackProxy);
            }
            catch (UiEngineException exception)
            {
                // UI engine errors are sent back as their own UipServiceErrorCode so the host can
                // tell them apart.
                throw new FaultException<UipServiceErrorCode>(exception.ToUipServiceErrorCode());
            }
            catch (Exception ex)
            {
                // Any other failure dooms the UIP before the host receives the generic UipDoomed
                // fault.
                _runningUip.UipDoomed(ex);
                throw new FaultException<UipServiceErrorCode>(UipServiceErrorCode.UipDoomed);
            }

            // Return a result that is signaled to be completed from the beginning
            return new ManualAsyncResult<bool>(asyncCallback: asyncCallback, asyncState: asyncState, resultOfSynchronousCompletion: false);
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.Frame.ICommunicationControl.Initialize call.
        /// </summary>
        /// <param name="asyncResult">An uFDI.Infrastructure.Frame.ICommunicationControl.BeginInitialize object that represents the pending asynchronous call.</param>
        public void EndInitialize(IAsyncResult asyncResult)
        {
        }

        /// <summary>
        /// Uninitializes the host control, this is called when the hosting process is shutting down the UIP
        /// </summary>
        public void Uninitialize()
        {
            // Only tells the UIP that the host is disconnecting. Locks, subscriptions and direct
            // access are undone by Uninitialize(Action<Exception>).
            _runningUip.HostProcessDisconnectingFromUipService();
        }

        /// <summary>
        /// Notify the UIP that a message box has been opened on its behalf
        /// </summary>
        public void MessageBoxOpened(IntPtr messageBoxWindowHandle)
        {
            // Fire-and-forget: the host gets no result. Errors from starting or ending the window
            // factory call are only traced through the UIP.
            try
            {
                // Unlike most calls here, this completion is not moved to the dispatcher;
                // EndMessageBoxOpened runs on whatever thread the factory calls back on.
                _deviceWindowFactory.BeginMessageBoxOpened(
                    messageBoxWindowHandle,
                    _runningUip,
                    ar =>
                    {
                        try
                        {
                            _deviceWindowFactory.EndMessageBoxOpened(ar);
                        }
                        catch (Exception ex)
                        {
                            _runningUip.TraceError("Error occured during MessageBoxOpened service call.  Exception:" + ex.Message, ex);
                        }
                    }, null);
            }
            catch (Exception ex)
            {
                _runningUip.TraceError("Error occured during MessageBoxOpened service call.  Exception:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Notify the UIP that a message box has been closed on its behalf
        /// </summary>
        public void MessageBoxClosed(IntPtr messageBoxWindowHandle)
        {
            // Counterpart of MessageBoxOpened, with the same fire-and-forget handling and error
            // tracing.
            try
            {
                _deviceWindowFactory.BeginMessageBoxClosed(
                    messageBoxWindowHandle,
                    _runningUip,
                    ar =>
                    {
                        try
                        {
                            _deviceWindowFactory.EndMessageBoxClosed(ar);
                        }
                        catch (Exception ex)
                        {
                            _runningUip.TraceError("Error occured during MessageBoxClosed service call.  Exception:" + ex.Message, ex);
                        }
                    }, null);
            }
            catch (Exception ex)
            {
                _runningUip.TraceError("Error occured during MessageBoxClosed service call.  Exception:" + ex.Message, null);
            }
        }

        /// <summary>
        /// Ivoked when Apply button is initiated by uip
        /// </summary>
        public void Notify(
            uDTMList<AuditTrailNotification> auditTrailNotifications,
            string description,
            bool isOnlineNotification)
        {
            // Forwards audit trail notifications only when the client site offers an audit trail;
            // otherwise the call does nothing. InvokeAction turns any exception into a fault for
            // the host.
            InvokeAction(() =>
            {
                if (_runningUip.UipManager.DefaultUipManagerClientSite.AuditTrail != null)
                {
                    _runningUip.UipManager
                        .DefaultUipManagerClientSite
                        .AuditTrail
                        .Notify(auditTrailNotifications, description, isOnlineNotification);
                }
            });
        }

        /// <summary>
        /// Starts an asynchronous UI invocation of a function.
        /// </summary>
        public IAsyncResult BeginOpenDtmUi(
            Guid functionId,
            AsyncCallback callback,
            object asyncState)
        {
            // The result object goes back to the caller at once. Opening the UI is queued on the
            // dispatcher, and the result is signalled only when the UI manager's own callback
            // arrives.
            var aor = new ManualAsyncResult<InvokeId>(callback, asyncState);

            // Schedule the opening UI on the UI thread
            _runningUip.Dispatcher.BeginInvoke(new Action(() =>
            {
                // InvokeAction converts every exception to FaultException, so catching
                // FaultException here catches any failure in starting the open.
                try
                {
                    // Passes the UIP's current context, trace level, country and culture, so the
                    // opened function runs with the same settings as the UIP itself.
                    InvokeAction(() =>
                        _runningUip.UipManager.BeginOpenDtmUi(
                            functionId,
                            _runningUip.Context,
                            _runningUip.TraceLevel,
                            _runningUip.CurrentCountry,
                            _runningUip.CurrentCulture,
                            ar =>
                            {
                                // The UI manager's completion is moved back to the dispatcher
                                // before EndOpenDtmUi is called.
                                _runningUip.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    try
                                    {
                                        // Only the InvokeId from the manager's result is kept; it
                                        // becomes the Result read by EndOpenDtmUi.
                                        var invokeId = InvokeFunc(() => _runningUip.UipManager.EndOpenDtmUi(ar).InvokeId);
                                        aor.ReportCompletion(invokeId);
                                    }
                                    catch (FaultException ex)
                                    {
                                        aor.ReportFailure(ex);
                                    }
                                }), null);
                            },
                            null));
                }
                catch (FaultException ex)
                {
                    aor.ReportFailure(ex);
                }
            }), null);

            return aor;
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.Frame.IPresentation.OpenDtmUi call.
        /// </summary>
        public InvokeId EndOpenDtmUi(IAsyncResult asyncResult)
        {
            // Expects the object returned by BeginOpenDtmUi; any other IAsyncResult fails the
            // cast. Blocks the calling thread until ReportCompletion or ReportFailure has
            // signalled the handle.
            var aor = (ManualAsyncResult<InvokeId>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            return aor.Result;
        }

        /// <summary>
        /// Starts an asynchronous UI invocation of a function.
        /// </summary>
        public IAsyncResult BeginOpenDtmUiModal(
            Guid functionId,
            AsyncCallback callback,
            object asyncState)
        {
            // Same flow as BeginOpenDtmUi, but it yields no value; false only fills the bool
            // result slot.
            var aor = new ManualAsyncResult<bool>(callback, asyncState);

            // Schedule the opening UI on the UI thread
            _runningUip.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    InvokeAction(() =>
                        _runningUip.UipManager.BeginOpenDtmUiModal(
                            functionId,
                            _runningUip.Context,
                            _runningUip.TraceLevel,
                            _runningUip.CurrentCountry,
                            _runningUip.CurrentCulture,
                            ar =>
                            {
                                _runningUip.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    try
                                    {
                                        // InvokeAction wraps EndOpenDtmUiModal so any failure
                                        // arrives as FaultException and is reported instead of
                                        // escaping on the dispatcher.
                                        InvokeAction(() => _runningUip.UipManager.EndOpenDtmUiModal(ar));
                                        aor.ReportCompletion(false);
                                    }
                                    catch (FaultException ex)
                                    {
                                        aor.ReportFailure(ex);
                                    }
                                }), null);
                            },
                            null));
                }
                catch (FaultException ex)
                {
                    aor.ReportFailure(ex);
                }
            }), null);

            return aor;
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.Frame.IPresentation.OpenDtmUiModal call.
        /// </summary>
        public void EndOpenDtmUiModal(IAsyncResult asyncResult)
        {
            // Waits for the modal open to finish. Reading Result surfaces whatever outcome the
            // operation reported.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            var closeUiContinuation = aor.Result;
        }

        /// <summary>
        /// Starts an asynchronous close of a UI function that was opened earlier
        /// </summary>
        public IAsyncResult BeginCloseDtmUi(
            InvokeId invokeId,
            AsyncCallback callback,
            object asyncState)
        {
            // Closing is queued on the dispatcher like opening, and the result is signalled from
            // the manager's callback.
            var aor = new ManualAsyncResult<bool>(callback, asyncState);

            // Schedule closing UI on UI thread
            _runningUip.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // A null invokeId means the UIP's own invocation; the fallback is read on the
                    // dispatcher, when the close actually starts.
                    if (invokeId == null)
                    {
                        invokeId = _runningUip.InvokeId;
                    }

                    _runningUip.UipManager.BeginCloseDtmUi(
                        invokeId,
                        ar =>
                        {
                            _runningUip.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    // Unlike the open calls, failures here are not wrapped by
                                    // InvokeAction. Each exception type is mapped explicitly
                                    // below.
                                    _runningUip.UipManager.EndCloseDtmUi(ar);
                                    aor.ReportCompletion(false);
                                }
                                catch (UiEngineException ex)
                                {
                                    // CannotCloseUi is re-sent as FdiCannotCloseUiException so the
                                    // host receives that specific typed fault. Other engine errors
                                    // go through the general mapping.
                                    aor.ReportFailure(ex.ErrorCode == UiEngineErrorCode.CannotCloseUi ? 
                                        ToFaultException(new FdiCannotCloseUiException(ex.Message)) : ToFaultException(ex));
                                }
                                catch (Exception ex)
                                {
                                    // Any other exception type becomes a fault through the same
                                    // mapping, so the caller's End call always sees a
                                    // FaultException.
                                    aor.ReportFailure(ToFaultException(ex));
                                }
                            }), null);
                        },
                        null);
                }
                catch (UiEngineException ex)
                {
                    // Same mapping for errors thrown synchronously while starting the close.
                    aor.ReportFailure(ex.ErrorCode == UiEngineErrorCode.CannotCloseUi ? 
                        ToFaultException(new FdiCannotCloseUiException(ex.Message)) : ToFaultException(ex));
                }
                catch (Exception ex)
                {
                    aor.ReportFailure(ToFaultException(ex));
                }
            }), null);

            return aor;
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.Frame.IPresentation.CloseDtmUi call.
        /// </summary>
        public void EndCloseDtmUi(IAsyncResult asyncResult)
        {
            // Waits for the close to finish. Reading Result surfaces the outcome reported by the
            // callback.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            var closeUiContinuation = aor.Result;
        }

        /// <summary>
        /// Invokes the trace event data.
        /// </summary>
        public void TraceData(TraceEventTypes eventType, string classification, string message, string[] data)
        {
            // Runs synchronously on the caller's thread. Any failure in the trace sink reaches the
            // host as a fault.
            InvokeAction(() =>
            {
                if (_trace != null)
                {
                    // Stays null unless there is data, so null and empty arrays both reach the
                    // trace sink as null. Example: {"a","b"} becomes object[]{"a","b"}, and {}
                    // becomes null.
                    object[] da = null;

                    if (data != null && data.Length > 0)
                    {
                        da = new object[data.Length];
                        // Each element is copied one by one into an object array, because the sink
                        // takes object[] rather than string[].
                        for (var i = 0; i < data.Length; i++)
                        {
                            da[i] = data[i];
                        }
                    }
                    _trace.TraceData(eventType, classification, message, da);
                }
            });
        }

        /// <summary>
        /// Invokes the trace event.
        /// </summary>
        public void TraceEvent(TraceEventTypes eventType, string classification, string message)
        {
            // Also used by this class's own cleanup code to report errors. When no trace sink
            // exists the call does nothing.
            InvokeAction(() =>
                {
                    if (_trace != null)
                    {
                        _trace.TraceEvent(eventType, classification, message);
                    }
                });
        }

        /// <summary>
        /// Loads the current user settings.
        /// </summary>
        public uDTMList<UserSetting> LoadUserSettings()
        {
            // Runs synchronously on the WCF thread, not the dispatcher; store errors come back as
            // faults.
            return InvokeFunc(() => _userSettings.LoadUserSettings());
        }

        /// <summary>
        /// Saves the user settings.
        /// </summary>
        public void SaveUserSettings(uDTMList<UserSetting> settings)
        {
            // Same synchronous handling as loading. The settings list is passed through unchanged.
            InvokeAction(() => _userSettings.SaveUserSettings(settings));
        }

        /// <summary>
        /// Initializes the import of file.
        /// </summary>
        public IAsyncResult BeginInitImport(string suggestedFileName, string filter, int suggestedFilterIndex, 
            AsyncCallback callback, object asyncState)
        {
            // Completes only after the user has picked a file and the handler has opened it.
            // Creating the dialog is queued on the dispatcher because it involves UI.
            var asyncOperation = new ManualAsyncResult<InitImportResponse>(callback, asyncState);

            _dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // The factory's callback does not run the dialog itself; it passes the result
                    // to CreateImportFileDialogCompleted, which queues the dialog on the
                    // dispatcher.
                    _deviceWindowFactory.BeginCreateImportFileDialog(
                        _runningUip, suggestedFileName, filter, suggestedFilterIndex, 
                            createFileDialogCompleted =>
                            {
                                CreateImportFileDialogCompleted(createFileDialogCompleted, asyncOperation);
                            }, null);
                }
                catch (Exception exception)
                {
                    // Only a synchronous failure to start creating the dialog is reported here.
                    // Later errors are reported by the completion methods.
                    asyncOperation.ReportFailure(ToFaultException(exception));
                }
            }), null);

            return asyncOperation;
        }

        /// <summary>
        /// Ends the initialization of import.
        /// </summary>
        public InitImportResponse EndInitImport(IAsyncResult asyncResult)
        {
            // Blocks until the file is open or a failure was reported. Result then carries the
            // handle, the path and the filter index.
            var aor = (ManualAsyncResult<InitImportResponse>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            return aor.Result;
        }

        private void CreateImportFileDialogCompleted(IAsyncResult asyncResult,
            ManualAsyncResult<InitImportResponse> asyncOperation)
        {
            // The factory may call back on another thread, and a modal dialog must be shown on the
            // UI thread, so the rest is queued on the dispatcher.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                CreateImportFileDialogCompletedOnDispatcher(asyncResult, asyncOperation);
            }), null);
        }

        private void CreateImportFileDialogCompletedOnDispatcher(IAsyncResult asyncResult,
            ManualAsyncResult<InitImportResponse> asyncOperation)
        {
            IFileDialog fileDialog = null;

            try
            {
                fileDialog = _deviceWindowFactory.EndCreateImportFileDialog(asyncResult);
                // ShowDialog is modal and returns only when the user closes the dialog. That can
                // take a long time, during which the UIP may be shut down.
                var dialogResult = fileDialog.ShowDialog();

                // The UIP may have been closed while the modal dialog was up. If so, don't continue
                if (IsUipClosed())
                {
                    return;
                }

                // A null result and a false result are both treated as a user cancel and reach the
                // host as an FdiRequestCancelledException fault.
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    throw new FdiRequestCancelledException("User has canceled import operation");
                }

                // Import needs an existing file. An empty path, or a path that no longer exists,
                // is reported as an unexpected error that includes the path.
                if (string.IsNullOrEmpty(fileDialog.FullyQualifiedFileName) || 
                    !System.IO.File.Exists(fileDialog.FullyQualifiedFileName))
                {
                    throw new FdiUnexpectedErrorException("Selected file not is not available for import. " + 
                        "Path selected : " + fileDialog.FullyQualifiedFileName);
                }
            }

            catch (Exception ex)
            {
                // Every failure in this block, including the two exceptions thrown above, becomes
                // a typed fault on the pending operation.
                asyncOperation.ReportFailure(ToFaultException(ex));
                return;
            }

            // Reached only when the dialog returned true and the file exists, so fileDialog is
            // non-null here.
            OpenFileToImport(fileDialog.FullyQualifiedFileName, fileDialog.SelectedFilterIndex, asyncOperation);
        }

        private void OpenFileToImport(string path, int selecteFilterIndex,
            ManualAsyncResult<InitImportResponse> asyncOperation)
        {
            // The handler reports either a handle or an exception. On success the response carries
            // the handle, the selected path and the filter index the user chose.
            _fileImportExportHandle.OpenFileToImport(path, (handle, exception) =>
            {
                if (exception != null)
                {
                    asyncOperation.ReportFailure(ToFaultException(exception));
                    return;
                }

                // ReSharper disable once UseObjectOrCollectionInitializer
                var response = new InitImportResponse();
                response.FileHandle = handle;
                response.FullyQualifiedFileName = path;
                response.SelectedFilterIndex = selecteFilterIndex;

                asyncOperation.ReportCompletion(response);
            });
        }

        /// <summary>
        /// Reads the import data.
        /// </summary>
        public IAsyncResult BeginReadImport(uint fileHandle, int maxLength, AsyncCallback callback, object asyncState)
        {
            // No dispatcher hop: the read is handed straight to the file handler. The handle must
            // come from EndInitImport, and maxLength is passed through unchanged.
            var asyncOperation = new ManualAsyncResult<byte[]>(callback, asyncState);
            _fileImportExportHandle.ReadImport(fileHandle, maxLength, (data, exception) =>
            {
                if (exception != null)
                {
                    asyncOperation.ReportFailure(ToFaultException(exception));
                    return;
                }

                // Whatever byte array the handler returned becomes Result of EndReadImport.
                asyncOperation.ReportCompletion(data);
            });

            return asyncOperation;

        }

        /// <summary>
        /// Ends the reading of import data.
        /// </summary>
        public byte[] EndReadImport(IAsyncResult asyncResult)
        {
            // Blocks until the handler has reported the data or a failure.
            var aor = (ManualAsyncResult<byte[]>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            return aor.Result;
        }

        /// <summary>
        /// Finishes the import of file.
        /// </summary>
        public IAsyncResult BeginFinishImport(uint fileHandle, AsyncCallback callback, object asyncState)
        {
            // Closes the import handle. The bool result only fills the result slot.
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            _fileImportExportHandle.CloseImportFile(fileHandle, exception =>
            {
                if (exception != null)
                {
                    asyncOperation.ReportFailure(ToFaultException(exception));
                    return;
                }

                asyncOperation.ReportCompletion(false);
            });

            return asyncOperation;
        }

        /// <summary>
        /// Ends the import of file.
        /// </summary>
        public void EndFinishImport(IAsyncResult asyncResult)
        {
            // Waits for the close. Reading Result surfaces any failure reported by the handler.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            _ = aor.Result;
        }


        /// <summary>
        /// Initializes the export of file.
        /// </summary>
        public IAsyncResult BeginInitExport(string suggestedFileName, string filter, int suggestedFilterIndex,
            AsyncCallback callback, object asyncState)
        {
            // Same flow as import: the export dialog is created on the dispatcher and completes
            // only after the file has been created or opened.
            var asyncOperation = new ManualAsyncResult<InitExportResponse>(callback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    _deviceWindowFactory.BeginCreateExportFileDialog(
                        _runningUip, suggestedFileName, filter, suggestedFilterIndex,
                            createFileDialogCompleted =>
                            {
                                CreateExportFileDialogCompleted(createFileDialogCompleted, asyncOperation);
                            }, null);
                }
                catch (Exception exception)
                {
                    // Only synchronous failures to start the dialog are reported here.
                    asyncOperation.ReportFailure(ToFaultException(exception));
                }
            }), null);

            return asyncOperation;
        }

        /// <summary>
        /// Ends the initailization of export.
        /// </summary>
        public InitExportResponse EndInitExport(IAsyncResult asyncResult)
        {
            // Blocks until the export file is ready or a failure was reported.
            var aor = (ManualAsyncResult<InitExportResponse>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            return aor.Result;
        }

        private void CreateExportFileDialogCompleted(IAsyncResult asyncResult,
            ManualAsyncResult<InitExportResponse> asyncOperation)
        {
            // Moves the dialog onto the dispatcher, as on the import side.
            _dispatcher.BeginInvoke(new Action(() =>
            {
                CreateExportFileDialogCompletedOnDispatcher(asyncResult, asyncOperation);
            }), null);
        }

        private void CreateExportFileDialogCompletedOnDispatcher(IAsyncResult asyncResult,
           ManualAsyncResult<InitExportResponse> asyncOperation)
        {
            IFileDialog fileDialog = null;

            try
            {
                // The factory's result is read, then shown modally on the UI thread.
                fileDialog = _deviceWindowFactory.EndCreateExportFileDialog(asyncResult);
                var dialogResult = fileDialog.ShowDialog();

                // The UIP may have been closed while the modal dialog was up. If so, don't continue
                if (IsUipClosed())
                {
                    return;
                }

                // A null or false dialog result is reported as a user cancel.
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    throw new FdiRequestCancelledException("User has canceled import operation");
                }

                // Unlike import, the file need not exist yet; only an empty path is refused,
                // because CreateOrOpenFileToExport can create the file.
                if (string.IsNullOrEmpty(fileDialog.FullyQualifiedFileName))
                {
                    throw new FdiUnexpectedErrorException("File path to export not selected.");
                }
            }
            catch (Exception ex)
            {
                asyncOperation.ReportFailure(ToFaultException(ex));
                return;
            }

            // Reached only after the user confirmed and a path was chosen.
            CreateOrOpenFileToExport(fileDialog.FullyQualifiedFileName, fileDialog.SelectedFilterIndex, asyncOperation);
        }

        private void CreateOrOpenFileToExport(string path, int selecteFilterIndex, 
            ManualAsyncResult<InitExportResponse> asyncOperation)
        {
            // The handler either creates the file or opens it. Success packs the handle, path and
            // filter index into the response.
            _fileImportExportHandle.CreateOrOpenFileToExport(path, (handle, exception) =>
            {
                if (exception != null)
                {
                    asyncOperation.ReportFailure(ToFaultException(exception));
                    return;
                }

                // ReSharper disable once UseObjectOrCollectionInitializer
                var response = new InitExportResponse();
                response.FileHandle = handle;
                response.FullyQualifiedFileName = path;
                response.SelectedFilterIndex = selecteFilterIndex;

                asyncOperation.ReportCompletion(response);
            });
        }

        /// <summary>
        /// Writes the export data.
        /// </summary>
        public IAsyncResult BeginWriteExport(uint fileHandle, byte[] data, AsyncCallback callback, object asyncState)
        {
            // The bytes go straight to the file handler for the given export handle, with no
            // dispatcher hop.
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            _fileImportExportHandle.WriteExport(fileHandle, data, exception =>
            {
                if (exception != null)
                {
                    asyncOperation.ReportFailure(ToFaultException(exception));
                    return;
                }

                asyncOperation.ReportCompletion(false);
            });

            return asyncOperation;
        }

        /// <summary>
        /// Ends the writing of export data.
        /// </summary>
        public void EndWriteExport(IAsyncResult asyncResult)
        {
            // Waits for the write. Reading Result surfaces any failure reported by the handler.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            _ = aor.Result;
        }

        /// <summary>
        /// Finishes the export of file.
        /// </summary>
        public IAsyncResult BeginFinishExport(uint fileHandle, bool doSave, 
            AsyncCallback callback, object asyncState)
        {
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            // doSave is passed to the handler together with the handle, so the handler decides
            // whether the written data is kept when the file is closed.
            _fileImportExportHandle.CloseExportFile(fileHandle, doSave, exception =>
            {
                if (exception != null)
                {
                    asyncOperation.ReportFailure(ToFaultException(exception));
                    return;
                }

                asyncOperation.ReportCompletion(false);
            });

            return asyncOperation;
        }

        /// <summary>
        /// Ends the export of file.
        /// </summary>
        public void EndFinishExport(IAsyncResult asyncResult)
        {
            // Waits for the export close. Reading Result surfaces any failure reported by the
            // handler.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            _ = aor.Result;
        }


        /// <summary>
        /// Initializes the open file using windows default application.
        /// </summary>
        public IAsyncResult BeginInitOpenDefaultApplication(string suggestedFileName, AsyncCallback callback, object asyncState)
        {
            // Forwards to the client site's default-application service. The uint returned by its
            // End call becomes Result of EndInitOpenDefaultApplication.
            var asyncOperation = new ManualAsyncResult<uint>(callback, asyncState);
            try
            {
                InvokeAction(() =>
                    _openDefaultApplication.BeginInitOpenDefaultApplication(suggestedFileName, ar =>
                    {
                        try
                        {
                            // InvokeFunc turns an End failure into a fault. The catch below takes
                            // any exception type, so every failure is reported on the operation.
                            var returnResult = InvokeFunc(() => _openDefaultApplication.EndInitOpenDefaultApplication(ar));
                            asyncOperation.ReportCompletion(returnResult);
                        }
                        catch (Exception exception)
                        {
                            asyncOperation.ReportFailure(exception);
                        }
                    }, null));
            }
            catch (FaultException exception)
            {
                // Only synchronous failures to start the call are reported here. InvokeAction has
                // already turned them into FaultException.
                asyncOperation.ReportFailure(exception);
            }

            return asyncOperation;
        }

        /// <summary>
        /// Ends the initialization of open default application.
        /// </summary>
        public uint EndInitOpenDefaultApplication(IAsyncResult asyncResult)
        {
            // Blocks until the default-application service has reported its value or a failure.
            var aor = (ManualAsyncResult<uint>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            return aor.Result;
        }

        /// <summary>
        /// Writes the open default application data.
        /// </summary>
        public IAsyncResult BeginWriteOpenDefaultApplication(uint fileHandle, byte[] data, 
            AsyncCallback callback, object asyncState)
        {
            // Writes the bytes through the default-application service for the handle that
            // EndInitOpenDefaultApplication returned.
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            try
            {
                InvokeAction(() =>
                    _openDefaultApplication.BeginWriteOpenDefaultApplication(fileHandle, data, ar =>
                    {
                        try
                        {
                            InvokeAction(() => _openDefaultApplication.EndWriteOpenDefaultApplication(ar));
                            asyncOperation.ReportCompletion(false);
                        }
                        catch (Exception exception)
                        {
                            asyncOperation.ReportFailure(exception);
                        }
                    }, null));
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }

            return asyncOperation;
        }

        /// <summary>
        /// Ends the writing of open default application data.
        /// </summary>
        public void EndWriteOpenDefaultApplication(IAsyncResult asyncResult)
        {
            // Waits for the write. Reading Result surfaces any failure reported.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            _ = aor.Result;
        }


        /// <summary>
        /// Finishes the open default application.
        /// </summary>
        public IAsyncResult BeginFinishOpenDefaultApplication(uint fileHandle, bool doOpen, 
            AsyncCallback callback, object asyncState)
        {
            // Finishes the default-application sequence. doOpen is passed through together with
            // the handle.
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            try
            {
                InvokeAction(() =>
                    _openDefaultApplication.BeginFinishOpenDefaultApplication(fileHandle, doOpen, ar =>
                    {
                        try
                        {
                            InvokeAction(() => _openDefaultApplication.EndFinishOpenDefaultApplication(ar));
                            asyncOperation.ReportCompletion(false);
                        }
                        catch (Exception exception)
                        {
                            asyncOperation.ReportFailure(exception);
                        }
                    }, null));
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }

            return asyncOperation;
        }

        /// <summary>
        /// Ends the finish of open default application.
        /// </summary>
        public void EndFinishOpenDefaultApplication(IAsyncResult asyncResult)
        {
            // Waits for the finish. Reading Result surfaces any failure reported.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            _ = aor.Result;
        }

        /// <summary>
        /// Returns host hosting properties
        /// </summary>
        public uDTMList<HostProperty> GetHostingProperties()
        {
            // Answered synchronously from the list read at construction; no device or dispatcher
            // call is involved.
            return _hostProperties;
        }

        /// <summary>
        /// Starts an asynchronous acquisition of a lock on the specified Device.
        /// </summary>
        public IAsyncResult BeginInitLock(
            NodeSpecifier node, 
            string context,
            AsyncCallback callback,
            object asyncState)
        {
            // The lock is recorded only after access control confirms it, so shutdown releases
            // only locks that were actually granted.
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            try
            {
                // A null node is refused before access control is called.
                if (node == null)
                {
                    throw new FdiInvalidNodeException("Invalid node(null) is supplied to InitLock.");
                }

                InvokeAction(() => 
                    _accessControl.BeginInitLock(
                node, 
                context, 
                ar =>
                {
                    try
                    {
                        // InvokeAction turns an EndInitLock failure into FaultException. The catch
                        // below then reports it, and the node is not recorded.
                        InvokeAction(() => _accessControl.EndInitLock(ar));
                        lock (_sync)
                        {
                            // Entries are deduplicated by NodePath and UseOnline. Locking path P
                            // online twice stores one entry; P online and P offline store two.
                            if (!_locks.Any(x => x.NodePath == node.NodePath && x.UseOnline == node.UseOnline))
                            {
                                _locks.Add(node);
                            }
                        }
                        asyncOperation.ReportCompletion(false);
                    }
                    catch (FaultException exception)
                    {
                        asyncOperation.ReportFailure(exception);
                    }
                }, 
                null));
            }
            catch (FaultException exception)
            {
                // Synchronous failures in starting the lock call are reported on the operation
                // instead of being thrown to the host.
                asyncOperation.ReportFailure(exception);
            }

            return asyncOperation;
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.DeviceAccess.IAccessControl.InitLock call.
        /// </summary>
        public void EndInitLock(IAsyncResult asyncResult)
        {
            // Waits for the lock attempt. Reading Result surfaces any failure reported.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            _ = aor.Result;
        }

        /// <summary>
        /// Starts an asynchronous release of a lock on the specified Device.
        /// </summary>
        public IAsyncResult BeginExitLock(
            NodeSpecifier node,
            AsyncCallback callback,
            object asyncState)
        {
        
            // The node must match a recorded lock by NodePath and UseOnline. The entry is removed
            // before access control is asked to release it.
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            try
            {
                InvokeAction(() => 
                    {
                        lock (_sync)
                        {
                            // A null node, or a node that was never locked, gives
                            // FdiInvalidStateException inside InvokeAction; it becomes a fault
                            // reported on the operation.
                            var foundNode = node == null ? null : _locks.FirstOrDefault(x => x.NodePath == node.NodePath && x.UseOnline == node.UseOnline);
                            if (foundNode == null)
                            {
                                throw new FdiInvalidStateException("Releasing lock on a node '" + node?.NodePath + "' for which lock was not acquired.");
                            }
                            // The entry goes once the release is requested, so the shutdown loop
                            // will not try to release this node again, however the call ends.
                            _locks.Remove(foundNode);
                        }

                        _accessControl.BeginExitLock(
                            node,
                            ar =>
                            {
                                try
                                {
                                    // InvokeAction turns an EndExitLock failure into
                                    // FaultException for the catch below.
                                    InvokeAction(() => _accessControl.EndExitLock(ar));
                                    asyncOperation.ReportCompletion(false);
                                }
                                catch (FaultException exception)
                                {
                                    asyncOperation.ReportFailure(exception);
                                }
                            },
                            null);
                    });

                
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }
            return asyncOperation;
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.DeviceAccess.IAccessControl.ExitLock call.
        /// </summary>
        public void EndExitLock(IAsyncResult asyncResult)
        {
            // Waits for the release. Reading Result surfaces any failure reported.
            var aor = (ManualAsyncResult<bool>)asyncResult;
            aor.AsyncWaitHandle.WaitOne();
            _ = aor.Result;
        }

        /// <summary>
        /// Cancels the browse requests.
        /// </summary>
        public void CancelBrowse(ulong transactionId)
        {
            // An unknown transactionId gives null, and the '?.' makes the call a no-op. An id
            // registered for another operation type throws FdiUnexpectedErrorException, which
            // InvokeAction passes to the caller as a fault. Cancel may block until the browse has
            // started.
            InvokeAction(() =>
                GetCancellableTransaction<UipServiceBase.CancellableAsyncOperation<uDTMList<BrowseResult>>>(transactionId)?.Cancel());
        }

        /// <summary>
        /// Ends the browse requests.
        /// </summary>
        public uDTMList<BrowseResult> EndBrowse(IAsyncResult asyncResult)
        {
            // Waits for the browse result, removes the transaction id from the map and disposes
            // the operation.
            return EndCancellableOperation<uDTMList<BrowseResult>>(asyncResult);
        }

        /// <summary>
        /// Cancels the read requests.
        /// </summary>
        public void CancelRead(ulong transactionId)
        {
            // Same lookup as CancelBrowse, typed for read operations.
            InvokeAction(() =>
                GetCancellableTransaction<UipServiceBase.CancellableAsyncOperation<uDTMList<ReadResult>>>(transactionId)?.Cancel());
        }

        /// <summary>
        /// Ends the read requests.
        /// </summary>
        public uDTMList<ReadResult> EndRead(IAsyncResult asyncResult)
        {
            // Waits, unregisters the transaction and returns the read results.
            return EndCancellableOperation<uDTMList<ReadResult>>(asyncResult);
        }

        /// <summary>
        /// Cancels the write requests.
        /// </summary>
        public void CancelWrite(ulong transactionId)
        {
            // Same lookup as CancelBrowse, typed for write operations.
            InvokeAction(() => 
                GetCancellableTransaction<UipServiceBase.CancellableAsyncOperation<uDTMList<WriteResult>>>(transactionId)?.Cancel());
        }

        /// <summary>
        /// Ends the write requests.
        /// </summary>
        public uDTMList<WriteResult> EndWrite(IAsyncResult asyncResult)
        {
            // Waits, unregisters the transaction and returns the write results.
            return EndCancellableOperation<uDTMList<WriteResult>>(asyncResult);
        }

        /// <summary>
        /// A ManualAsyncResult that also holds the underlying device-model operation and a delegate
        /// that cancels it. The reset event marks that the underlying operation is known, so Cancel
        /// can wait for it.
        /// </summary>
        private class CancellableAsyncOperation<T> : ManualAsyncResult<T>
        {
            /// <summary>
            /// The device-model cancel method for this kind of operation, for example
            /// BeginCancelBrowse. It is called with the underlying operation.
            /// </summary>
            private readonly Action<IAsyncResult> _cancelOperation;
            private IAsyncResult _actualOperation;
            private System.Threading.ManualResetEvent _manualResetEvent;
            
            public CancellableAsyncOperation(Action<IAsyncResult> cancelOperation, AsyncCallback asyncCallback, object asyncState) : base(asyncCallback, asyncState)
            {
                _cancelOperation = cancelOperation;
                _manualResetEvent = new System.Threading.ManualResetEvent(false);
            }

            /// <summary>
            /// The operation is stored before the event is set, so a Cancel that wakes up always
            /// sees it.
            /// </summary>
            public void SetAsyncOperation(IAsyncResult asyncResult)
            {
                _actualOperation = asyncResult;
                _manualResetEvent.Set();
            }

            /// <summary>
            /// Blocks until SetAsyncOperation has run. It then asks for cancellation only while the
            /// underlying operation is unfinished; once that operation is done, the call does
            /// nothing.
            /// </summary>
            public void Cancel()
            {
                _manualResetEvent.WaitOne();
                if (!_actualOperation.IsCompleted)
                {
                    _cancelOperation(_actualOperation);
                }
            }

            /// <summary>
            /// On explicit disposal the reset event reference is dropped before the base result is
            /// disposed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _manualResetEvent = null;
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Starts an asynchronous browse of a Device.
        /// </summary>
        public IAsyncResult BeginBrowse(
            ulong transactionId,
            NodeSpecifier nodeToBrowse, 
            AsyncCallback callback, 
            object asyncState)
        {
            // The operation is registered under transactionId before the browse starts, so
            // CancelBrowse can find it. A duplicate id makes AddCancellableTransaction throw
            // directly out of this method.
            var asyncOperation
                = new UipServiceBase.CancellableAsyncOperation<uDTMList<BrowseResult>>(
                    _deviceModel.BeginCancelBrowse, callback, asyncState);
            AddCancellableTransaction(transactionId, asyncOperation);

            // The device callback may run before BeginBrowse returns. Reporting the result does
            // not depend on SetAsyncOperation; only Cancel waits for it.
            InvokeAction(() =>
            {
                // Start the browse
                var browseResult = _deviceModel.BeginBrowse( nodeToBrowse, ar => 
                {
                    try
                    {
                        // InvokeFunc turns an EndBrowse failure into FaultException, and the catch
                        // reports it on the operation.
                        var result = InvokeFunc(() => _deviceModel.EndBrowse(ar));
                        asyncOperation.ReportCompletion(result);
                    }
                    catch (Exception exception)
                    {
                        asyncOperation.ReportFailure(exception);
                    }
                }, null);

                // Unblocks any Cancel call waiting for the underlying browse operation.
                asyncOperation.SetAsyncOperation(browseResult);
            });

            return asyncOperation;
        }

        /// <summary>
        /// Starts an asynchronous read of Device information.
        /// </summary>
        public IAsyncResult BeginRead(
            ulong transactionId,
            uDTMList<ReadSpecifier> attributesToRead, 
            bool returnInnerErrorInfo,
            uint maxAge,
            AsyncCallback callback, 
            object asyncState)
        {
            // Same registration and cancel wiring as BeginBrowse, using BeginCancelRead. maxAge
            // and returnInnerErrorInfo are passed through unchanged.
            var asyncOperation 
                = new UipServiceBase.CancellableAsyncOperation<uDTMList<ReadResult>>(
                    _deviceModel.BeginCancelRead, callback, asyncState);
            AddCancellableTransaction(transactionId, asyncOperation);

            InvokeAction(() =>
            {
                // Start the read
                var readResult = _deviceModel.BeginRead(
                    attributesToRead,
                    returnInnerErrorInfo,
                    maxAge,
                    ar => {
                        try
                        {
                            // InvokeFunc converts every EndRead failure to FaultException, so the
                            // narrower catch below still catches all of them.
                            var result = InvokeFunc(() => _deviceModel.EndRead(ar));
                            asyncOperation.ReportCompletion(result);
                        }
                        catch (FaultException exception)
                        {
                            asyncOperation.ReportFailure(exception);
                        }
                    }, 
                    null);

                    // Stores the underlying read so CancelRead can cancel it.
                    asyncOperation.SetAsyncOperation(readResult);
            });

            return asyncOperation;
        }

        /// <summary>
        /// Starts an asynchronous write of Device information.
        /// </summary>
        public IAsyncResult BeginWrite(
            ulong transactionId,
            uDTMList<WriteSpecifier> variablesToWrite, 
            bool returnInnerErrorInfo, 
            AsyncCallback callback, 
            object asyncState)
        {
            // Same pattern again, using BeginCancelWrite as the cancel delegate.
            var asyncOperation 
                = new UipServiceBase.CancellableAsyncOperation<uDTMList<WriteResult>>(
                    _deviceModel.BeginCancelWrite, callback, asyncState);
            AddCancellableTransaction(transactionId, asyncOperation);

            InvokeAction(() =>
            {
                // Start the write
                var writeResult = _deviceModel.BeginWrite(
                    variablesToWrite,
                    returnInnerErrorInfo,
                    ar => {
                        try
                        {
                            // InvokeFunc converts every EndWrite failure to FaultException, which
                            // the catch below reports.
                            var result = InvokeFunc(() => _deviceModel.EndWrite(ar));
                            asyncOperation.ReportCompletion(result);
                        }
                        catch (FaultException exception)
                        {
                            asyncOperation.ReportFailure(exception);
                        }
                    }, 
                    null);

                    // Stores the underlying write so CancelWrite can cancel it.
                    asyncOperation.SetAsyncOperation(writeResult);
            });


            return asyncOperation;
        }

        /// <summary>
        /// Transaction ids must be unique among operations not yet ended. Reusing an id before its
        /// End call throws FdiUnexpectedErrorException and nothing is registered.
        /// </summary>
        private void AddCancellableTransaction(ulong transactionId, IAsyncResult asyncOperation)
        {
            lock (_sync)
            {
                if (_cancellableTransactions.ContainsKey(transactionId))
                {
                    throw new FdiUnexpectedErrorException("The transactionId supplied is already in use.");
                }

                _cancellableTransactions.Add(transactionId, asyncOperation);
            }
        }

        /// <summary>
        /// Finds the entry by the operation object itself, because End receives only the
        /// IAsyncResult and not the id.
        /// </summary>
        private void RemoveCancellableTransaction(IAsyncResult asyncOperation)
        {
            lock (_sync)
            {
                var existingTransaction = _cancellableTransactions.FirstOrDefault(a => a.Value == asyncOperation);
                _cancellableTransactions.Remove(existingTransaction.Key);
            }
        }

        /// <summary>
        /// Returns null when the id is unknown, for example after End already removed it. It throws
        /// when the stored operation is not of the requested type, so a Cancel method cannot act on
        /// an operation of another kind.
        /// </summary>
        private T GetCancellableTransaction<T>(ulong transactionId)  
            where T : IAsyncResult
        {
            lock (_sync)
            {
                if (!_cancellableTransactions.ContainsKey(transactionId))
                {
                    return default(T);
                }

                if (!(_cancellableTransactions[transactionId] is T))
                {
                    throw new FdiUnexpectedErrorException("Invalid transcationId supplied.");
                }

                return (T)_cancellableTransactions[transactionId];
            }
        }

        /// <summary>
        /// Shared End logic for browse, read and write: wait for completion, remove the
        /// transaction, then return Result. The finally block disposes the operation even when
        /// Result throws. If the cast fails, the variable stays null and nothing is disposed.
        /// </summary>
        private TReturn EndCancellableOperation<TReturn>(IAsyncResult asyncResult)
        {
            CancellableAsyncOperation<TReturn> asyncOperation = null;
            try
            {
                asyncOperation = (CancellableAsyncOperation<TReturn>)asyncResult;
                asyncOperation.AsyncWaitHandle.WaitOne();
                RemoveCancellableTransaction(asyncOperation);

                return asyncOperation.Result;
            }
            finally
            {
                asyncOperation?.Dispose();
            }
        }

        /// <summary>
        /// Subscribe is used to create channel to send subscription details and receive call-back method
        /// </summary>
        /// <param name="requestedUpdateRate">Interval of call-back</param>
        /// <param name="callback">Callback method (not used)</param>
        /// <param name="asyncState">async-state (not used)</param>
        /// <returns>async interface with value of subscription id when completed</returns>
        public IAsyncResult BeginCreateSubscription(
            uint requestedUpdateRate,
            AsyncCallback callback, 
            object asyncState)
        {
            // DataChangeNotification is registered as the device model's change callback. The new
            // id is recorded only after EndCreateSubscription succeeds, so shutdown deletes only
            // subscriptions that exist.
            var asyncOperation = new ManualAsyncResult<SubscriptionId>(callback, asyncState);
            try
            {
                InvokeAction(() => 
                    _deviceModel.BeginCreateSubscription(
                        requestedUpdateRate, 
                        DataChangeNotification,
                        ar =>
                        {
                            try
                            {
                                // InvokeFunc turns a creation failure into FaultException before
                                // it is reported.
                                var subscriptionId = InvokeFunc(()=> _deviceModel.EndCreateSubscription(ar));
                                lock (_sync)
                                {
                                    _subscriptions.Add(subscriptionId);
                                }
                                asyncOperation.ReportCompletion(subscriptionId);
                            }
                            catch (Exception exception)
                            {
                                asyncOperation.ReportFailure(exception);
                            }
                        }, 
                        null));
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }

            return asyncOperation;
        }

        /// <summary>
        /// Pushes device data changes to the host through the callback channel set in
        /// BeginInitialize. Fire-and-forget: failures, including a missing channel, are only traced
        /// with the subscription id.
        /// </summary>
        private void DataChangeNotification(
            SubscriptionId subscriptionId,
            uDTMList<ChangeNotificationData> changeNotificationData)
        {
            try
            {
                _callbackProxy.BeginDataChangeNotification(subscriptionId, changeNotificationData, ar =>
                {
                    try
                    {
                        _callbackProxy.EndDataChangeNotification(ar);
                    }
                    catch(Exception exception)
                    {
                        _runningUip.TraceError("Error occured during data change notification for subscriptionId: " + subscriptionId + ". Exception:" + exception.Message, exception);
                    }
                }, null);
            }
            catch (Exception exception)
            {
                _runningUip.TraceError("Error occured during data change notification for subscriptionId: " + subscriptionId + ". Exception:" + exception.Message, exception);
            }
        }

        /// <summary>
        /// Subscribe End method
        /// </summary>
        /// <param name="asyncResult">async-result (It is read for result</param>
        /// <returns>Subscription Id</returns>
        public SubscriptionId EndCreateSubscription(IAsyncResult asyncResult)
        {
            // Blocks until the subscription id, or a failure, has been reported.
            var asyncOperation = (ManualAsyncResult<SubscriptionId>)asyncResult;
            asyncOperation.AsyncWaitHandle.WaitOne();

            return asyncOperation.Result;
        }

        /// <summary>
        /// Starts an asynchronous request to add monitored data items to a subscription.
        /// </summary>
        public IAsyncResult BeginSubscribe(
            SubscriptionId subscriptionId, 
            uDTMList<MonitoredItemSpecifier> monitoredItemsToAdd, 
            bool returnInnerErrorInfo, 
            AsyncCallback callback, 
            object asyncState)
        {
            // Adds monitored items to an existing subscription. Unlike creation and deletion, it
            // does not change the recorded subscription list.
            var asyncOperation = new ManualAsyncResult<uDTMList<SubscribeResult>>(callback, asyncState);
            try
            {
                InvokeAction(() => 
                    _deviceModel.BeginSubscribe(
                            subscriptionId, 
                            monitoredItemsToAdd, 
                            returnInnerErrorInfo, 
                            ar =>{
                                try
                                {
                                    // InvokeFunc makes every EndSubscribe failure a FaultException
                                    // that the catch can report.
                                    var subscribeResult = InvokeFunc(() => _deviceModel.EndSubscribe(ar));
                                    asyncOperation.ReportCompletion(subscribeResult);
                                }
                                catch (FaultException exception)
                                {
                                    asyncOperation.ReportFailure(exception);
                                }
                            }, 
                            null));
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }

            return asyncOperation;
        }

        /// <summary>
        /// Ends an asynchronous subscribe call.
        /// </summary>
        public uDTMList<SubscribeResult> EndSubscribe(IAsyncResult asyncResult)
        {
            // Blocks until the per-item subscribe results, or a failure, have been reported.
            var asyncOperation = (ManualAsyncResult<uDTMList<SubscribeResult>>)asyncResult;
            asyncOperation.AsyncWaitHandle.WaitOne();

            return asyncOperation.Result;
        }


        /// <summary>
        /// Starts an asynchronous request to unsubscribe from a list of monitored data items.
        /// </summary>
        /// <param name="subscriptionId">Id of the subscription.</param>
        /// <param name="monitoredItemIds">A list of monitored item ID's that uniquely identify
        /// the monitored data items to delete from the subscription.</param>
        /// <param name="callback">Called when the operation is finished</param>
        /// <param name="asyncState">When the async operation is complete, this value is return in <see cref="M:Fdi.Infrastructure.DeviceAccess.IDeviceModel.EndUnsubscribe(System.IAsyncResult)"/></param>
        public IAsyncResult BeginUnsubscribe(
            SubscriptionId subscriptionId, 
            uDTMList<MonitoredItemId> monitoredItemIds, 
            AsyncCallback callback, 
            object asyncState)
        {
            // Removes monitored items without touching the recorded subscription ids. The
            // subscription itself stays alive.
            var asyncOperation 
                = new ManualAsyncResult<uDTMList<UnsubscribeResult>>(callback, asyncState);
            try
            {
                InvokeAction(() => 
                    _deviceModel.BeginUnsubscribe(
                    subscriptionId, 
                    monitoredItemIds, 
                    ar => {
                        try
                        {
                            // InvokeFunc makes every EndUnsubscribe failure a FaultException that
                            // the catch can report.
                            var unsubscribeResult = InvokeFunc(() => _deviceModel.EndUnsubscribe(ar));
                            asyncOperation.ReportCompletion(unsubscribeResult);
                        }
                        catch (FaultException exception)
                        {
                            asyncOperation.ReportFailure(exception);
                        }
                    }, 
                    null));
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }

            return asyncOperation;
        }

        /// <summary>
        /// Ends an asynchronous unsubscribe call.
        /// </summary>
        /// <param name="asyncResult">The async result received in AsyncCallback invoked during<see cref="M:Fdi.Infrastructure.DeviceAccess.IDeviceModel.BeginUnsubscribe(Fdi.Infrastructure.DeviceAccess.SubscriptionId,uDTM.Framework.Datatypes.uDTMList{Fdi.Infrastructure.DeviceAccess.MonitoredItemId},System.AsyncCallback,System.Object)"/> call.</param>
        /// <returns>
        /// Returns an out-collection representing result of Unsubscribe operation for each MonitoredItemId passed in inCollection.
        /// </returns>
        public uDTMList<UnsubscribeResult> EndUnsubscribe(IAsyncResult asyncResult)
        {
            var asyncOperation
                = (ManualAsyncResult<uDTMList<UnsubscribeResult>>)asyncResult;
            
            // Blocks until the per-item results, or a failure, have been reported.
            asyncOperation.AsyncWaitHandle.WaitOne();
            return asyncOperation.Result;
        }
        
        /// <summary>
        /// Starts an asynchronous deletion of a subscription.
        /// </summary>
        public IAsyncResult BeginDeleteSubscription(SubscriptionId subscriptionId, AsyncCallback callback, object asyncState)
        {
            // Only ids recorded by BeginCreateSubscription and not yet deleted are accepted. The
            // id is dropped from the list before the device call, so shutdown will not delete it
            // again.
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            try
            {
                InvokeAction(() =>
                {
                    lock (_sync)
                    {
                        // A null or unknown id throws inside InvokeAction; it becomes a fault that
                        // is reported on the operation.
                        if (subscriptionId == null || !_subscriptions.Contains(subscriptionId))
                        {
                            throw new FdiInvalidSubscriptionIdException("Invalid subscriptionId supplied.");
                        }
                        _subscriptions.Remove(subscriptionId);
                    }

                    _deviceModel.BeginDeleteSubscription(
                            subscriptionId,
                            ar =>
                            {
                                try
                                {
                                    InvokeAction(() => _deviceModel.EndDeleteSubscription(ar));
                                    asyncOperation.ReportCompletion(false);
                                }
                                catch (Exception exception)
                                {
                                    asyncOperation.ReportFailure(exception);
                                }
                            },
                            null);
                });
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }

            return asyncOperation;
        }

        /// <summary>
        /// Ends an asynchronous deletion of a subscription.
        /// </summary>
        public void EndDeleteSubscription(IAsyncResult asyncResult)
        {
            // Waits for the deletion. Reading Result surfaces any failure reported.
            var asyncOperation = (ManualAsyncResult<bool>)asyncResult;
            asyncOperation.AsyncWaitHandle.WaitOne();

            _ = asyncOperation.Result;
        }

        /// <summary>
        /// Starts an asynchronous request to initialize a readable and writeable direct access
        /// </summary>
        public IAsyncResult BeginInitDirectAccess(string context, AsyncCallback callback, object asyncState)
        {
            // The pending flag is set only after EndInitDirectAccess succeeds, so shutdown exits
            // only an access that was really opened.
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            try
            {
                InvokeAction(() =>
                    _directAccess.BeginInitDirectAccess(
                        context,
                        ar =>
                        {
                            try
                            {
                                InvokeAction(() => _directAccess.EndInitDirectAccess(ar));
                                _pendingDirectAccess = true;
                                asyncOperation.ReportCompletion(false);
                            }
                            catch (FaultException exception)
                            {
                                asyncOperation.ReportFailure(exception);
                            }
                        },
                       null));
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }
            return asyncOperation;
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.DeviceAccess.IDirectAccess.InitDirectAccess call.
        /// </summary>
        public void EndInitDirectAccess(IAsyncResult asyncResult)
        {
            // Waits for the open. Reading Result surfaces any failure reported.
            var asyncOperation = (ManualAsyncResult<bool>)asyncResult;
            asyncOperation.AsyncWaitHandle.WaitOne();
            _ = asyncOperation.Result;
        }

        /// <summary>
        /// Starts an asynchronous request to send data to the field device and waits for a response from the field device.
        /// </summary>
        public IAsyncResult BeginTransfer(string sendData, AsyncCallback callback, object asyncState)
        {
            // Sends a string to the device through direct access. The returned string becomes
            // Result of EndTransfer.
            var asyncOperation = new ManualAsyncResult<string>(callback, asyncState);
            try
            {
                InvokeAction(() =>
                    _directAccess.BeginTransfer(
                        sendData,
                        ar =>
                        {
                            try
                            {
                                // InvokeFunc makes every EndTransfer failure a FaultException that
                                // the catch reports.
                                var dataToTransfer = InvokeFunc(() => _directAccess.EndTransfer(ar));
                                asyncOperation.ReportCompletion(dataToTransfer);
                            }
                            catch (FaultException exception)
                            {
                                asyncOperation.ReportFailure(exception);
                            }
                        },
                       null));
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }
            return asyncOperation;
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.DeviceAccess.IDirectAccess.Transfer call.
        /// </summary>
        public string EndTransfer(IAsyncResult asyncResult)
        {
            // Blocks until the device's response string, or a failure, has been reported.
            var asyncOperation = (ManualAsyncResult<string>)asyncResult;
            asyncOperation.AsyncWaitHandle.WaitOne();
            return asyncOperation.Result;
        }

        /// <summary>
        /// Starts an asynchronous request to close the direct access
        /// </summary>
        public IAsyncResult BeginExitDirectAccess(bool invalidateCache, AsyncCallback callback, object asyncState)
        {
            var asyncOperation = new ManualAsyncResult<bool>(callback, asyncState);
            try
            {
                // Cleared before the request, so even if the exit fails, shutdown will not try to
                // exit again. The caller's invalidateCache is passed through, whereas shutdown
                // always passes true.
                _pendingDirectAccess = false;
                InvokeAction(() =>
                    _directAccess.BeginExitDirectAccess(
                        invalidateCache,
                        ar =>
                        {
                            try
                            {
                                InvokeAction(() => _directAccess.EndExitDirectAccess(ar));
                                asyncOperation.ReportCompletion(false);
                            }
                            catch (FaultException exception)
                            {
                                asyncOperation.ReportFailure(exception);
                            }
                        },
                       null));
                       
            }
            catch (FaultException exception)
            {
                asyncOperation.ReportFailure(exception);
            }
            return asyncOperation;
        }

        /// <summary>
        /// Ends a pending asynchronous uFDI.Infrastructure.DeviceAccess.IDirectAccess.ExitDirectAccess call.
        /// </summary>
        /// <param name="asyncResult"></param>
        public void EndExitDirectAccess(IAsyncResult asyncResult)
        {
            // Waits for the exit. Reading Result surfaces any failure reported.
            var asyncOperation = (ManualAsyncResult<bool>)asyncResult;
            asyncOperation.AsyncWaitHandle.WaitOne();
            _ = asyncOperation.Result;
        }

        // Checks whether the UIP is shutting down or already gone
        private bool IsUipClosed()
        {
            // Deactivating, Deactivated and Disposed all count as closed. The dialog completions
            // check this after ShowDialog returns, because the UIP may have shut down while the
            // modal dialog was open.
            return _runningUip.Status == UipStatus.Deactivating ||
                _runningUip.Status == UipStatus.Deactivated ||
                _runningUip.Status == UipStatus.Disposed;
        }

        // Helper for all calls from the host's binding client threads, making sure to not wrap custom exceptions.
        // Errors that occur here are the result of something wrong in the service or the UIP
        private static T InvokeFunc<T>(Func<T> method)
        {
            // Every exception thrown by the delegate goes through ToFaultException, so callers
            // here only ever see FaultException.
            try
            {
                return method();
            }
            catch (Exception ex)
            {
                throw ToFaultException(ex);
            }
        }

        // Helper for all calls from the host's binding client threads, making sure to not wrap custom exceptions.
        // Errors that occur here are the result of something wrong in the service or the UIP
        private static void InvokeAction(Action method)
        {
            // Wraps an action as a function returning a dummy true, so actions get the same
            // exception conversion as InvokeFunc.
            InvokeFunc(() =>
            {
                method();
                return true;
            });
        }

        /// <summary>
        /// The type checks run from top to bottom and the first match wins, so the specific Fdi
        /// types and FdiServiceResultException are tested before the general FdiException. Anything
        /// else becomes FdiUnexpectedErrorException. Each fault carries a new detail object built
        /// only from the message, so the original stack trace and inner exception are not sent to
        /// the host.
        /// </summary>
        private static FaultException ToFaultException(Exception ex)
        {
            if (ex is FdiAccessDeniedException)
            {
                return new FaultException<FdiAccessDeniedException>(
                    new FdiAccessDeniedException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiAlreadyLockedException)
            {
                return new FaultException<FdiAlreadyLockedException>(
                    new FdiAlreadyLockedException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiAlreadyOpenedModalException)
            {
                return new FaultException<FdiAlreadyOpenedModalException>(
                    new FdiAlreadyOpenedModalException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiAlreadyOpenedNonModalException)
            {
                return new FaultException<FdiAlreadyOpenedNonModalException>(
                    new FdiAlreadyOpenedNonModalException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiCannotCloseUiException)
            {
                return new FaultException<FdiCannotCloseUiException>(
                    new FdiCannotCloseUiException(ex.Message), new FaultReason(ex.Message));
            }
            if (ex is FdiInvalidArgumentsException)
            {
                return new FaultException<FdiInvalidArgumentsException>(
                    new FdiInvalidArgumentsException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiInvalidNodeException)
            {
                return new FaultException<FdiInvalidNodeException>(
                    new FdiInvalidNodeException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiInvalidStateException)
            {
                return new FaultException<FdiInvalidStateException>(
                    new FdiInvalidStateException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiInvalidSubscriptionIdException)
            {
                return new FaultException<FdiInvalidSubscriptionIdException>(
                    new FdiInvalidSubscriptionIdException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiIOException)
            {
                return new FaultException<FdiIOException>(
                    new FdiIOException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiLockRequiredException)
            {
                return new FaultException<FdiLockRequiredException>(
                    new FdiLockRequiredException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiMaxAgeInvalidException)
            {
                return new FaultException<FdiMaxAgeInvalidException>(
                    new FdiMaxAgeInvalidException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiNothingToDoException)
            {
                return new FaultException<FdiNothingToDoException>(
                    new FdiNothingToDoException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiNotSupportedException)
            {
                return new FaultException<FdiNotSupportedException>(
                    new FdiNotSupportedException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiOutOfMemoryException)
            {
                return new FaultException<FdiOutOfMemoryException>(
                    new FdiOutOfMemoryException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiRequestCancelledException)
            {
                return new FaultException<FdiRequestCancelledException>(
                    new FdiRequestCancelledException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiTimeoutException)
            {
                return new FaultException<FdiTimeoutException>(
                    new FdiTimeoutException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiTooManyOperationsException)
            {
                return new FaultException<FdiTooManyOperationsException>(
                    new FdiTooManyOperationsException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiTooManySubscriptionsException)
            {
                return new FaultException<FdiTooManySubscriptionsException>(
                    new FdiTooManySubscriptionsException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiUnexpectedErrorException)
            {
                return new FaultException<FdiUnexpectedErrorException>(
                    new FdiUnexpectedErrorException(ex.Message), new FaultReason(ex.Message));
            }

            if (ex is FdiServiceResultException)
            {
                // FdiServiceResultException is the only type whose extra data is kept: the status
                // code and inner error info are copied into the new detail object.
                var e = (FdiServiceResultException)ex;
                StatusCode statusCode = e.StatusCode;
                InnerErrorInfo innerErrorInfo = e.ErrorInfo;

                return new FaultException<FdiServiceResultException>(
                    new FdiServiceResultException(ex.Message, null, statusCode, innerErrorInfo),
                    new FaultReason(ex.Message));
            }

            // Fallback for FdiException types not matched above. Their specific type is lost, but
            // the message is kept.
            if (ex is FdiException)
            {
                return new FaultException<FdiException>(new FdiException(ex.Message), new FaultReason(ex.Message));
            }

            // Any non-Fdi exception, including framework exceptions, reaches the host as
            // FdiUnexpectedErrorException carrying the same message.
            return new FaultException<FdiUnexpectedErrorException>(
                    new FdiUnexpectedErrorException(ex.Message), new FaultReason(ex.Message));
        }
    }
}
