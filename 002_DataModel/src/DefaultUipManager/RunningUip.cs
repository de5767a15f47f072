/*
 * Drives one UIP from the open request to its final teardown. The steps are: fetch startup info
 * from the client site, check the strong-name signature of non-HTML UIP assemblies, open a service
 * host, and start a separate host executable that connects back to that service. After the host
 * connects, the code asks it to create its window, registers the window with the window factory,
 * and shows the UIP. Each asynchronous completion is marshalled back onto the dispatcher with
 * BeginInvoke. Progress is recorded in a private state machine whose Enter methods reject
 * unexpected transitions. Opening succeeds or fails through _asyncOpenDtmUiOperation, and closing
 * is signalled through registered closed callbacks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Threading;
using System.Windows.Threading;
using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;
using Context = uFDI.Infrastructure.Dtm.Ui.Context;

namespace Fdi.Ui.DefaultUipManager
{
    /// <summary>
    /// One instance per open request. The constructor starts the asynchronous startup at once, so
    /// callers only learn the outcome through the async result they passed in.
    /// </summary>
    internal class RunningUip : IUipInfo, IRemoteUipWindow
    {
        #region constants

        /// <summary>
        /// StartUipHostProcess picks the x86 host only when CpuInformation is exactly "x86"; any
        /// other value, including null, selects the MSIL host. Both names are resolved in the
        /// directory of the executing assembly.
        /// </summary>
        private const string HOST_EXE_x86 = "uFdi.UipHost.x86.exe";
        private const string HOST_EXE_MSIL = "uFdi.UipHost.MSIL.exe";

        #endregion Constants

        /// <summary>
        /// Assigned in ServiceHostOpenFinishedOnDispatcher; this STA thread only runs
        /// StartUipHostProcess and is not joined anywhere in this class.
        /// </summary>
        private Thread _Thread;

        /// <summary>
        /// Completed with this object on success or failed with a UiEngineException. A non-modal
        /// UIP completes once shown; a modal UIP completes only when its service host has closed.
        /// Several paths check IsCompleted first so the result is reported at most once from them.
        /// </summary>
        readonly ManualAsyncResult<IUipInfo> _asyncOpenDtmUiOperation;
        private readonly Guid _functionId;
        private readonly InvokeId _invokeId;
        private readonly Context _context;

        private readonly CultureInfo _currentCulture;
        private readonly RegionInfo _currentCountry;

        private readonly Dispatcher _dispatcher;
        private readonly UipManager _uipManager;

        private TraceEventTypes _traceLevel;
        private UipStatus _uipStatus;
        private UipState _uipState;

        /// <summary>
        /// Null until EnterUipStartupInfoReceivedState runs, which is why Title and DeviceAccess
        /// test it for null.
        /// </summary>
        private UipStartupInfo _uipStartupInfo;
        /// <summary>
        /// May be raised to true by the startup info's RequiresModalUi but is never reset to false.
        /// </summary>
        private bool _isModal;

        /// <summary>
        /// Filled from EndCreateUipHostWindow and reset to IntPtr.Zero by both service-host close
        /// paths.
        /// </summary>
        private IntPtr _uipWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Assigned only when the service host has finished opening, so the teardown methods that
        /// call _serviceHost rely on that state having been reached.
        /// </summary>
        private UipServiceHostBase _serviceHost;

        private Process _uipHostProcess;
        /// <summary>
        /// Set when the host process connects, wrapped in FaultHandledUipServiceCallbackProxy;
        /// every later host call goes through this wrapper.
        /// </summary>
        private IUipServiceCallbackContract _uipServiceCallbackProxy;

        /// <summary>
        /// Stops BeginClose from sending a second close request while one is pending;
        /// InvokeRegisteredClosedFinishedCallbacks clears it so a later close can ask again.
        /// </summary>
        private bool _closeRequested;
        /// <summary>
        /// Filled by BeginClose and by the crash handler; each pending callback is invoked once by
        /// InvokeRegisteredClosedFinishedCallbacks and the list is then emptied.
        /// </summary>
        private readonly List<Action<Exception>> _uipClosedCallbacks;

        /// <summary>
        /// One-shot connect timer; it is disposed and nulled either when the host connects or when
        /// it fires while the state is still HostProcessStarted.
        /// </summary>
        private Timer _uipHostProcessConnectTimeoutTimer;

        /// <summary>
        /// Setting State to None here changes nothing, because _uipState already defaults to None,
        /// the first enum member; so no StatusChanged event is raised during construction.
        /// </summary>
        public RunningUip(
            ManualAsyncResult<IUipInfo> asyncOpenDtmUiOperation,
            Guid functionId,
            InvokeId invokeId,
            Context context,
            RegionInfo currentCourtry,
            CultureInfo currentCulture,
            TraceEventTypes initialTraceLevel,
            bool isModal,
            UipManager uipManager,
            Dispatcher dispatcher)
        {
            _asyncOpenDtmUiOperation = asyncOpenDtmUiOperation;
            _functionId = functionId;
            _invokeId = invokeId;
            _context = context;

            _currentCountry = currentCourtry;
            _currentCulture = currentCulture;

            _isModal = isModal;

            _uipManager = uipManager;
            _dispatcher = dispatcher;

            _traceLevel = initialTraceLevel;
            State = UipState.None;

            _closeRequested = false;
            _uipClosedCallbacks = new List<Action<Exception>>();

            // Raised before StartUip so the manager knows the instance even if StartUip fails
            // synchronously and calls RemoveRunningUip at once.
            _uipManager.RaiseUipCreatedEvent(this);

            StartUip();
        }

        #region properties

        public RegionInfo CurrentCountry
        {
            get { return _currentCountry; }
        }

        public CultureInfo CurrentCulture
        {
            get { return _currentCulture; }
        }

        /// <summary>
        /// Null until the host process connects; callers must not use it before the
        /// HostProcessConnectedToUipService state.
        /// </summary>
        public IUipServiceCallbackContract UipServiceCallbackProxy
        {
            get { return _uipServiceCallbackProxy; }
        }

        public UipStartupInfo UipStartupInfo
        {
            get { return _uipStartupInfo; }
        }

        public UipManager UipManager
        {
            get { return _uipManager; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        #endregion properties

        #region UIP lifetime management

        #region bootstrapping

        /// <summary>
        /// Only begins the fetch. The completion callback may run on any thread, so it is posted to
        /// the dispatcher, where the rest of the startup continues. A synchronous throw moves None
        /// straight to UipServiceClosed, removes the instance from the manager and fails the open.
        /// </summary>
        private void StartUip()
        {
            try
            {
                _uipManager.DefaultUipManagerClientSite.BeginGetUipStartupInfo(
                    _functionId,
                    asyncResult =>
                        _dispatcher.BeginInvoke(
                            (Action)(() => GetUipStartupInfoFinishedOnDispatcher(asyncResult))),
                    null);
            }
            catch (Exception ex)
            {
                TraceError("Failed to get UIP startup information. Exception: " + ex.Message, ex);
                EnterUipServiceClosedState();
                _uipManager.RemoveRunningUip(this);
                _asyncOpenDtmUiOperation.ReportFailure(new UiEngineException(UiEngineErrorCode.CouldNotRetrieveUipStartupInformation, ex));
            }
        }

        /// <summary>
        /// Runs in three guarded phases: end the fetch, check the assembly, then create and begin
        /// opening the service host. A failure in any phase removes the instance and fails the open
        /// with that phase's error code.
        /// </summary>
        private void GetUipStartupInfoFinishedOnDispatcher(IAsyncResult getUipStartupInfoAsyncResult)
        {
            UipServiceHostBase serviceHost;
            UipStartupInfo uipStartupInfo;

            // get UipStartupInfo
            try
            {
                uipStartupInfo = _uipManager.DefaultUipManagerClientSite.EndGetUipStartupInfo(getUipStartupInfoAsyncResult);

                // A null startup info fails the open without entering the closed state, so the
                // state stays None.
                if (uipStartupInfo == null)
                {
                    _uipManager.RemoveRunningUip(this);
                    _asyncOpenDtmUiOperation.ReportFailure(new UiEngineException(UiEngineErrorCode.CouldNotRetrieveUipStartupInformation));
                    return;
                }
            }
            catch (Exception ex)
            {
                TraceError("Failed to get UIP startup information. Exception: " + ex.Message, ex);
                EnterUipServiceClosedState();
                _uipManager.RemoveRunningUip(this);
                _asyncOpenDtmUiOperation.ReportFailure(new UiEngineException(UiEngineErrorCode.CouldNotRetrieveUipStartupInformation, ex));
                return;
            }

            try
            {
                // Entering the state first stores the startup info and may force modal mode before
                // anything else reads _isModal.
                EnterUipStartupInfoReceivedState(uipStartupInfo);

                // HTML UIPs have no assembly to check. For other UIPs, the assembly at
                // AssemblyPath must pass StrongNameSignatureVerificationEx, called with force
                // verification set to false; a false result fails the open with
                // UipSignatureVerificationFailed.
                if (!uipStartupInfo.IsHtmlUip)
                {
                    bool signatureVerificationOutcome;
                    bool isSignedAndValid = Win32.StrongNameSignatureVerificationEx(uipStartupInfo.AssemblyPath, false, out signatureVerificationOutcome);
                    if (!isSignedAndValid)
                    {
                        _uipManager.RemoveRunningUip(this);
                        _asyncOpenDtmUiOperation.ReportFailure(new UiEngineException(UiEngineErrorCode.UipSignatureVerificationFailed, new Exception("UIP assembly was not found or signature verification failed")));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                EnterUipServiceClosedState();
                _uipManager.RemoveRunningUip(this);
                _asyncOpenDtmUiOperation.ReportFailure(new UiEngineException(UiEngineErrorCode.UipSignatureVerificationFailed, ex));
                return;
            }

            try
            {
                // create service UIP service
                IUipServiceHostFactory serviceHostFactory =
                    _uipManager.HostingSettings == null || _uipManager.HostingSettings.UipServiceHostFactory == null
                        ? UipServiceHostFactory.Instance
                        : _uipManager.HostingSettings.UipServiceHostFactory;
                serviceHost = serviceHostFactory.CreateServiceHost(this);

                // The local serviceHost is captured in the callback because _serviceHost is only
                // assigned after EndOpen succeeds.
                serviceHost.BeginOpen(ar => ServiceHostOpenFinished(ar, serviceHost), null);
            }
            catch (Exception ex)
            {
                TraceError("Failed to host UIP service. Exception: " + ex.Message, ex);

                EnterUipServiceClosedState();
                _uipManager.RemoveRunningUip(this);
                _asyncOpenDtmUiOperation.ReportFailure(new UiEngineException(UiEngineErrorCode.CouldNotCreateUipHost, ex));
            }
        }

        /// <summary>
        /// Called on whatever thread completes the open and only forwards the result to the
        /// dispatcher.
        /// </summary>
        private void ServiceHostOpenFinished(IAsyncResult asyncResult, UipServiceHostBase serviceHost)
        {
            _dispatcher.BeginInvoke((Action)(() => ServiceHostOpenFinishedOnDispatcher(asyncResult, serviceHost)));
        }

        /// <summary>
        /// EndOpen surfaces any open error; on success the host is stored and the state becomes
        /// UipServiceListening before the host process is launched.
        /// </summary>
        private void ServiceHostOpenFinishedOnDispatcher(IAsyncResult asyncResult, UipServiceHostBase serviceHost)
        {
            // check whether service couldn't be instantiated
            try
            {
                serviceHost.EndOpen(asyncResult);

                // remember uip service
                // remember service instance for later use to be able to dispose it after uip has been closed.
                EnterUipServiceListeningState(serviceHost);
            }
            catch (Exception ex)
            {
                TraceError("Failed to host UIP service. Exception: " + ex.Message, ex);

                EnterUipServiceClosedState();
                _uipManager.RemoveRunningUip(this);
                _asyncOpenDtmUiOperation.ReportFailure(new UiEngineException(UiEngineErrorCode.CouldNotCreateUipHost, ex));
                return;
            }

            // The host process is started off the dispatcher on a new STA thread, so
            // StartUipHostProcess posts its state changes back through BeginInvoke.
            _Thread = new Thread(() =>
            {
                StartUipHostProcess(serviceHost.UipServiceContractUri);

            });

            _Thread.SetApartmentState(ApartmentState.STA);
            _Thread.Start();
        }

        #endregion bootstrapping

        #region uip host process start and connect-timeout

        /// <summary>
        /// Builds the command line as the service URI and the host application user model id joined
        /// by one space. The working directory is the value of the "LocalClientDataPath" host
        /// property, or null when no property has that key.
        /// </summary>
        private void StartUipHostProcess(Uri uipServiceContractUri)
        {
            string userModelId = _uipManager.HostingSettings.UipHostApplicationUserModelId;
            var localClientDataPath = this.UipStartupInfo.HostProperties.FirstOrDefault(x => x.Key == "LocalClientDataPath")?.Value;

            var uipHostExecutable = UipStartupInfo.CpuInformation == "x86" ? HOST_EXE_x86 : HOST_EXE_MSIL;

            ProcessStartInfo processStartInfo =
                  new ProcessStartInfo
                  {
                      FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), uipHostExecutable),
                      Arguments = uipServiceContractUri + " " + userModelId,
                      WorkingDirectory = localClientDataPath,

                      UseShellExecute = false,
                      CreateNoWindow = true,
                      Verb = "runas"
                  };

            try
            {
                // On failure the inner exception is preferred when present, wrapped as
                // CouldNotStartUipHost, and the listening service is torn down. That teardown
                // starts on this STA thread, not on the dispatcher.
                _uipHostProcess = Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Exception exception = ex.InnerException ?? ex;
                UiEngineException uiEngineException = new UiEngineException(UiEngineErrorCode.CouldNotStartUipHost, exception);
                TraceError("Failed to start UIP host process: " + exception.Message);
                DisposeServiceInstanceAndCloseServiceHostAfterFailure(uiEngineException);
                return;
            }

            // The state change and the timer are set up on the dispatcher. The timer's period of
            // -1 makes it fire once, after HostingSettings.UipHostProcessInitializeTimeoutInMs
            // milliseconds.
            _dispatcher.BeginInvoke((Action)(() =>
            {
                // remember iup host process
                EnterHostProcessStartedState(_uipHostProcess);

                // start timeout watching for connecting to host process
                _uipHostProcessConnectTimeoutTimer = new Timer(UipHostProcessConnectTimeoutElapsed, null, _uipManager.HostingSettings.UipHostProcessInitializeTimeoutInMs, -1);
            }));
        }

        /// <summary>
        /// Runs on a timer thread and re-checks on the dispatcher. If the host connected first, the
        /// state has moved past HostProcessStarted and nothing happens; otherwise the state becomes
        /// HostProcessConnectTimeout and the service is torn down with
        /// CouldNotConnectToUipHostProcess.
        /// </summary>
        private void UipHostProcessConnectTimeoutElapsed(object o)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                if (_uipState != UipState.HostProcessStarted)
                {
                    // Uip state changed. Nothing to do anymore...
                    return;
                }

                _uipHostProcessConnectTimeoutTimer.Dispose();
                _uipHostProcessConnectTimeoutTimer = null;
                EnterHostProcessConnectTimeoutState();

                var uiEngineException = new UiEngineException(UiEngineErrorCode.CouldNotConnectToUipHostProcess);
                DisposeServiceInstanceAndCloseServiceHostAfterFailure(uiEngineException);
            }));
        }

        #endregion uip host process start and connect-timeout

        #region UIP service disposal

        /// <summary>
        /// Disposes the service object, then begins closing the service host;
        /// ServiceHostClosedAfterFailure finishes the teardown. If a step throws synchronously, the
        /// instance is doomed and removed, and the open fails with the original exception, not the
        /// teardown one.
        /// </summary>
        private void DisposeServiceInstanceAndCloseServiceHostAfterFailure(Exception exception)
        {
            try
            {
                DisposeServiceObject(()=>
                                         {
                                             _serviceHost.BeginClose(ar => ServiceHostClosedAfterFailure(ar, exception),null);
                                         });
            }
            catch (Exception ex)
            {
                UipDoomed(ex);
                _uipManager.RemoveRunningUip(this);
                _asyncOpenDtmUiOperation.ReportFailure(exception);
            }
        }

        /// <summary>
        /// The finally block removes the instance and fails the open even when EndClose throws. A
        /// throw first dooms the instance, and Doomed is one of the states from which the closed
        /// state may be entered.
        /// </summary>
        private void ServiceHostClosedAfterFailure(IAsyncResult ar, Exception ex)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    UipServiceHost.EndClose(ar);
                }
                catch (Exception exception)
                {
                    UipDoomed(exception);
                }
                finally
                {
                    _uipWindowHandle = IntPtr.Zero;
                    _uipManager.RemoveRunningUip(this);
                    _asyncOpenDtmUiOperation.ReportFailure(ex);
                    EnterUipServiceClosedState();
                }
            }));
        }

        #endregion UIP service disposal

        #region uip host process connected, uip host window creation and uip host window shutdown

        /// <summary>
        /// Called when the host process connects to the service. Invoke is synchronous, so an
        /// exception thrown on the dispatcher, such as a timeout already reached, propagates back
        /// to the connecting caller.
        /// </summary>
        internal void HostProcessConnectedToUipService(IUipServiceCallbackContract uipServiceCallbackProxy)
        {
            _dispatcher.Invoke((Action)(() => HostProcessConnectedToUipServiceOnDispatcher(uipServiceCallbackProxy)));
        }

        /// <summary>
        /// The timer is disposed first. A timeout callback that is already queued then sees that
        /// the state is no longer HostProcessStarted and does nothing.
        /// </summary>
        private void HostProcessConnectedToUipServiceOnDispatcher(IUipServiceCallbackContract uipServiceCallbackProxy)
        {
            if (_uipHostProcessConnectTimeoutTimer != null)
            {
                _uipHostProcessConnectTimeoutTimer.Dispose();
                _uipHostProcessConnectTimeoutTimer = null;
            }

            //  check whether connect timeout has already been reached
            if (_uipState == UipState.HostProcessConnectTimeout)
            {
                // Once the connect timeout has fired, a late connection is refused by throwing
                // back through Invoke to the connecting caller.
                throw new UiEngineException(UiEngineErrorCode.CouldNotConnectToUipHostProcess);
            }

            // remember uip host process
            try
            {
                // If the state check fails, teardown starts and the same exception is rethrown to
                // the connecting caller; otherwise window creation begins.
                EnterHostProcessConnectedToUipServiceState(uipServiceCallbackProxy);
            }
            catch (UiEngineException ex)
            {
                DisposeServiceInstanceAndCloseServiceHostAfterFailure(ex);
                throw;
            }
            // create uip host window
            CreateUipHostWindowAndShowUip();
        }

        /// <summary>
        /// Sends the assembly path, title, modality, region and culture names and runtime
        /// identifier to the host. The window handle comes back through
        /// UipHostWindowCreationCompleted.
        /// </summary>
        private void CreateUipHostWindowAndShowUip()
        {
            // create uip host window
            try
            {
                _uipServiceCallbackProxy.BeginCreateUipHostWindow(_uipStartupInfo.AssemblyPath, _uipStartupInfo.Title, _isModal, _currentCountry.ToString(), _currentCulture.ToString(), _uipStartupInfo.FdiRuntimeIdentifier, UipHostWindowCreationCompleted, null);
            }
            catch (Exception ex)
            {
                // Marking the instance doomed first lets the later teardown enter the closed
                // state, which does not accept HostProcessConnectedToUipService.
                UipDoomed(ex);
                DisposeServiceInstanceAndCloseServiceHostAfterFailure(ex);
            }
        }

        private void UipHostWindowCreationCompleted(IAsyncResult ar)
        {
            _dispatcher.BeginInvoke((Action)(() => UipHostWindowCreationCompletedOnDispatcher(ar)));
        }

        /// <summary>
        /// Only a UiEngineException from EndCreateUipHostWindow is handled here; the host process
        /// is then asked to shut down, and the open fails with that exception once the shutdown has
        /// finished.
        /// </summary>
        private void UipHostWindowCreationCompletedOnDispatcher(IAsyncResult ar)
        {
            try
            {
                _uipWindowHandle = _uipServiceCallbackProxy.EndCreateUipHostWindow(ar);
            }
            catch (UiEngineException ex)
            {
                TraceError("Failed to create UIP host window. Exception: " + ex.Message, ex);

                ShutdownUipHostProcess(() => _asyncOpenDtmUiOperation.ReportFailure(ex));
                return;
            }

            EnterUipHostWindowCreatedState();

            // Registration completes asynchronously; OnUipWindowRegistered receives null on
            // success or the exception that occurred.
            RegisterUipWindowWithWindowFactory(OnUipWindowRegistered);
        }

        /// <summary>
        /// Begins the call, posts its completion to the dispatcher, and ends it there. The
        /// continuation gets null on success, and gets the exception if the End call or the Begin
        /// call throws.
        /// </summary>
        private void RegisterUipWindowWithWindowFactory(Action<Exception> continuation)
        {
            try
            {
                _uipManager.WindowFactory.BeginUipWindowOpened(
                        this,
                        ar =>
                        _dispatcher.BeginInvoke((Action)(() =>
                                                    {
                                                        try
                                                        {
                                                            _uipManager.WindowFactory.EndUipWindowOpened(ar);
                                                            continuation(null);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            continuation(ex);
                                                        }
                                                    })),null);
            }
            catch (Exception ex)
            {
                continuation(ex);
            }
        }

        /// <summary>
        /// A registration error shuts the host down and fails the open with CouldNotShowWindow,
        /// unless the open has already completed.
        /// </summary>
        private void OnUipWindowRegistered(Exception ex)
        {
            if (ex != null)
            {
                ShutdownUipHostProcess(() =>
                {
                    if (!_asyncOpenDtmUiOperation.IsCompleted)
                        _asyncOpenDtmUiOperation.ReportFailure(new UiEngineException(UiEngineErrorCode.CouldNotShowWindow, ex));
                });

                return;
            }

            //  in the meantime DTM might have asynchronously requested uip host process to close.
            //  big trouble... thus...
            if (_uipState == UipState.HostProcessDisconnectingFromUipService
                || _uipState == UipState.HostProcessDisconnectedFromUipService
                || _uipState == UipState.UipServiceClosed)
            {
                UnregisterUipWindowFromWindowFactoryAndReportCompletionOnUipOpeningFailed(new UiEngineException(UiEngineErrorCode.DtmTriedToCloseUipWhileUipWasBeingOpened));
            }
            else
            {
                // show UIP now
                ShowUip();
            }
        }

        /// <summary>
        /// Passes the system label, the context and the current trace level, so a level set before
        /// the UIP became operational reaches the host here.
        /// </summary>
        private void ShowUip()
        {
            try
            {
                _uipServiceCallbackProxy.BeginShowUip(_uipStartupInfo.SystemLabel, _context, _traceLevel, ShowUipCompleted, null);
            }
            catch (Exception ex)
            {
                TraceError("Failed to show UIP. Exception: " + ex.Message, ex);

                UnregisterUipWindowFromWindowFactoryAndReportCompletionOnUipOpeningFailed(new UiEngineException(UiEngineErrorCode.CouldNotShowWindow)); //not necessary to pass ex here
            }
        }

        private void ShowUipCompleted(IAsyncResult ar)
        {
            _dispatcher.BeginInvoke((Action)(() => ShowUipCompletedOnDispatcher(ar)));
        }

        /// <summary>
        /// The state is checked again after EndShowUip because the host may have disconnected while
        /// the show was in flight. Otherwise the UIP becomes operational. A non-modal open
        /// completes now; a modal open completes later, in SereviceHostCloseFinished.
        /// </summary>
        private void ShowUipCompletedOnDispatcher(IAsyncResult ar)
        {
            try
            {
                _uipServiceCallbackProxy.EndShowUip(ar);
            }
            catch (UiEngineException ex)
            {
                TraceError("Failed to show UIP. Exception: " + ex.Message, ex);

                UnregisterUipWindowFromWindowFactoryAndReportCompletionOnUipOpeningFailed(ex);

                return;
            }

            //  in the meantime DTM might have asynchronously requested uip host process to close.
            //  big trouble... thus...
            if (_uipState == UipState.HostProcessDisconnectingFromUipService
                || _uipState == UipState.HostProcessDisconnectedFromUipService
                || _uipState == UipState.UipServiceClosed)
            {
                UnregisterUipWindowFromWindowFactoryAndReportCompletionOnUipOpeningFailed(new UiEngineException(UiEngineErrorCode.DtmTriedToCloseUipWhileUipWasBeingOpened));
            }
            else
            {
                // inform uip manager about succeed operation
                EnterUipOperationalState();

                if (!_isModal)
                {
                    _asyncOpenDtmUiOperation.ReportCompletion(this);
                }
            }
        }

        /// <summary>
        /// Any error from unregistering is ignored; only the given exception is reported, and only
        /// if the open has not completed yet.
        /// </summary>
        private void UnregisterUipWindowFromWindowFactoryAndReportCompletionOnUipOpeningFailed(UiEngineException exception)
        {
            UnregisterUipWindowFromWindowFactory(ex =>
            {
                if (!_asyncOpenDtmUiOperation.IsCompleted)
                {
                    _asyncOpenDtmUiOperation.ReportFailure(exception);
                }
            });
        }

        /// <summary>
        /// Same Begin, dispatcher and End pattern as RegisterUipWindowWithWindowFactory, but for
        /// the window factory's closed notification.
        /// </summary>
        private void UnregisterUipWindowFromWindowFactory(Action<Exception> continuation)
        {

            try
            {
                _uipManager.WindowFactory.BeginUipWindowClosed(
                        this,
                        ar =>
                        _dispatcher.BeginInvoke((Action)(() =>
                                                    {
                                                        try
                                                        {
                                                            _uipManager.WindowFactory.EndUipWindowClosed(ar);
                                                            continuation(null);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            continuation(ex);
                                                        }
                                                    })),null);
            }
            catch (Exception ex)
            {
                continuation(ex);
            }
        }

        #endregion uip host process connected, uip host window creation and uip host window shutdown

        #region uip host process shutdown

        /// <summary>
        /// Called when the host process disconnects from the service. Calls arriving when the
        /// instance is doomed or already tearing down are dropped, so teardown starts at most once
        /// through this entry. A null exception marks a normal disconnect.
        /// </summary>
        internal void HostProcessDisconnectingFromUipService()
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                if (_uipState == UipState.Doomed
                    || _uipState == UipState.HostProcessDisconnectingFromUipService
                    || _uipState == UipState.HostProcessDisconnectedFromUipService
                    || _uipState == UipState.UipServiceClosed)
                    return;
                HandleHostProcessDisonnectingOnDispatcher(null);
            }));
        }

        /// <summary>
        /// The Exited handler is detached first so a planned disconnect is not also reported as a
        /// crash. Only a UIP that was operational has its window unregistered before teardown. If
        /// any step throws, the error is traced and teardown continues directly.
        /// </summary>
        private void HandleHostProcessDisonnectingOnDispatcher(UiEngineException uiEngineException)
        {
            try
            {
                _uipHostProcess.Exited -= UipHostProcessOnExited;
                var wasOperational = _uipState == UipState.UipOperatinal;
                EnterHostProcessDisconnectingFromUipServiceState();
                if (wasOperational)
                {
                    UnregisterUipWindowFromWindowFactory(ex =>
                                                         DisposeServiceInstanceAndCloseServiceHostOnDispatcher(uiEngineException)
                    );
                }
                else
                {
                    DisposeServiceInstanceAndCloseServiceHostOnDispatcher(uiEngineException);
                }
            }
            catch (Exception ex)
            {
                TraceError("Error occured while disconnecting host process from uip service. Exception:" + ex.Message, ex);
                DisposeServiceInstanceAndCloseServiceHostOnDispatcher(uiEngineException);
            }
        }

        /// <summary>
        /// Posted through BeginInvoke, so it runs after the current dispatcher work. It enters
        /// HostProcessDisconnectedFromUipService, disposes the service object, then begins closing
        /// the service host. A synchronous failure dooms the instance and passes that error to the
        /// closed callbacks.
        /// </summary>
        private void DisposeServiceInstanceAndCloseServiceHostOnDispatcher(UiEngineException uiEngineException)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    EnterHostProcessDisconnectedFromUipServiceState();
                    DisposeServiceObject(() =>
                    {
                        _serviceHost.BeginClose(ar =>
                                                    SereviceHostCloseFinished(ar, uiEngineException)
                                              , null);
                    });
                }
                catch (Exception ex)
                {
                    UipDoomed(ex);
                    _uipManager.RemoveRunningUip(this);
                    InvokeRegisteredClosedFinishedCallbacks(ex);
                }
            }));
        }

        /// <summary>
        /// Finishes teardown on the dispatcher. A modal open completes here: it fails with the
        /// given exception, for example UipCrashed, or succeeds with this object. Closed callbacks
        /// receive the given exception first, otherwise the close error, otherwise null.
        /// </summary>
        private void SereviceHostCloseFinished(IAsyncResult ar, UiEngineException uiEngineException)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                Exception closeException = null;
                try
                {
                    _serviceHost.EndClose(ar);
                    EnterUipServiceClosedState();
                }
                catch (Exception ex)
                {
                    UipDoomed(ex);
                    closeException = ex;
                }

                //  report closing of the UIP
                //  (in case the UIP has been closed asynchronously by host
                //  application
                //  do not report completion here!)
                if (_isModal && !_asyncOpenDtmUiOperation.IsCompleted)
                {
                    if (uiEngineException != null)
                        _asyncOpenDtmUiOperation.ReportFailure(uiEngineException);
                    else
                        _asyncOpenDtmUiOperation.ReportCompletion(this);
                }

                _uipHostProcess.Dispose();
                _uipWindowHandle = IntPtr.Zero;

                _uipManager.RemoveRunningUip(this);

                InvokeRegisteredClosedFinishedCallbacks(uiEngineException ?? closeException);
            }));

        }

        #endregion uip host process shutdown

        /// <summary>
        /// Asks the host to shut down and runs the continuation on the dispatcher in every case:
        /// after EndShutdown, even if it throws, or at once if the Begin call throws. Errors are
        /// only traced.
        /// </summary>
        private void ShutdownUipHostProcess(Action continuation)
        {
            try
            {
                _uipServiceCallbackProxy.BeginShutdown(
                    ar => _dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            _uipServiceCallbackProxy.EndShutdown(ar);
                        }
                        catch (Exception ex)
                        {
                            TraceError("Error while shutting down UIP. Exception: " + ex.Message, ex);
                        }

                        continuation();
                    })),null);
            }
            catch (Exception ex)
            {
                TraceError("Error while shutting down UIP. Exception: " + ex.Message, ex);
                continuation();
            }
        }

        /// <summary>
        /// Async uninitialization of the service singleton is preferred over IDisposable. Errors
        /// are traced and the continuation still runs, so the service-host close that callers chain
        /// after it goes ahead.
        /// </summary>
        private void DisposeServiceObject(Action continuation)
        {
            try
            {
                IAsyncUninitialization asyncUninitialization = _serviceHost.SingletonInstance as IAsyncUninitialization;

                if (asyncUninitialization != null)
                {
                    asyncUninitialization.Uninitialize(ex =>
                    {
                        if (ex != null)
                        {
                            TraceError("Error occured while disposing UIP service instance. Exception details: " + ex.Message, ex);
                        }
                        continuation();
                    });

                    return;
                }

                IDisposable disposable = _serviceHost.SingletonInstance as IDisposable;

                if (disposable != null)
                {
                    disposable.Dispose();
                    continuation();
                }
            }
            catch (Exception ex)
            {
                TraceError("Error occured while disposing UIP service instance. Exception details: " + ex.Message, ex);
                continuation();
            }
        }

        /// <summary>
        /// Raises the manager's unhandled exception event, traces, and moves to Doomed without any
        /// state check.
        /// </summary>
        internal void UipDoomed(Exception ex)
        {
            _uipManager.RaiseUnhandledExceptionEvent(ex);
            TraceError(ex.Message, ex);
            EnterDoomedState();
        }

        #endregion UIP lifetime management

        #region close management

        /// <summary>
        /// Returns at once; the decision is made on the dispatcher by state. An operational UIP
        /// registers a callback and sends at most one close request. UIPs still starting fail with
        /// "Uip not operational yet". UIPs already tearing down or doomed just wait for the closed
        /// callbacks. A closed UIP fails with "Uip already closed".
        /// </summary>
        public IAsyncResult BeginClose(AsyncCallback callback, object asyncState)
        {
            var beginCloseAsyncResult = new ManualAsyncResult<bool>(callback, asyncState);

            _dispatcher.BeginInvoke(
                new Action(() => 
                {
                    switch (_uipState)
                    {
                        case UipState.UipOperatinal:

                            RegisterClosedCallback(ex => ReportCompletionOrFailure(beginCloseAsyncResult, ex));

                            if (!_closeRequested)
                                RequestClose();

                            break;
                        case UipState.None:
                        case UipState.UipStartupInfoReceived:
                        case UipState.UipServiceListening:
                        case UipState.HostProcessStarted:
                        case UipState.HostProcessConnectTimeout:
                        case UipState.HostProcessConnectedToUipService:
                        case UipState.UipHostWindowCreated:
                            beginCloseAsyncResult.ReportFailure(new InvalidOperationException("Uip not operational yet"));
                            break;
                        case UipState.HostProcessDisconnectingFromUipService:
                        case UipState.HostProcessDisconnectedFromUipService:
                        case UipState.Doomed:
                            RegisterClosedCallback(ex => ReportCompletionOrFailure(beginCloseAsyncResult, ex));
                            break;
                        case UipState.UipServiceClosed:
                            {
                                beginCloseAsyncResult.ReportFailure(new InvalidOperationException("Uip already closed"));
                            }
                            break;
                    }
                }));

            return beginCloseAsyncResult;
        }

        /// <summary>
        /// The flag is set only after BeginRequestClose returns without throwing. A throw notifies
        /// waiting callers with UipDidNotCloseInTime and then dooms the instance.
        /// </summary>
        private void RequestClose()
        {
            try
            {
                _uipServiceCallbackProxy.BeginRequestClose(RequestCloseFinished, null);
                _closeRequested = true;
            }
            catch (Exception ex)
            {
                var uiEngineException = new UiEngineException(UiEngineErrorCode.UipDidNotCloseInTime, ex);
                InvokeRegisteredClosedFinishedCallbacks(uiEngineException);
                UipDoomed(uiEngineException);
            }
        }

        /// <summary>
        /// False from EndRequestClose means the UIP declined; waiting callers get
        /// UipWouldNotCloseNow and the flag is cleared so a later BeginClose can ask again. True
        /// sends nothing here: callbacks fire when the host disconnects and the service host has
        /// closed.
        /// </summary>
        private void RequestCloseFinished(IAsyncResult requestCloseAsyncResult)
        {
            _dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        if (!_uipServiceCallbackProxy.EndRequestClose(requestCloseAsyncResult))
                        {
                            InvokeRegisteredClosedFinishedCallbacks(new UiEngineException(UiEngineErrorCode.UipWouldNotCloseNow));
                        }
                    }
                    catch (Exception ex)
                    {
                        var uiEngineException = new UiEngineException(UiEngineErrorCode.UipDidNotCloseInTime, ex);
                        InvokeRegisteredClosedFinishedCallbacks(uiEngineException);
                        UipDoomed(uiEngineException);
                    }
                }));
        }

        /// <summary>
        /// Success completes with the value false; an exception thrown while reporting dooms the
        /// instance instead of reaching the caller.
        /// </summary>
        private void ReportCompletionOrFailure(ManualAsyncResult<bool> beginCloseAsyncResult, Exception ex)
        {
            try
            {
                if (ex == null)
                {
                    beginCloseAsyncResult.ReportCompletion(false);
                }
                else
                {
                    beginCloseAsyncResult.ReportFailure(ex);
                }
            }
            catch (Exception x)
            {
                UipDoomed(x);
            }
        }

        /// <summary>
        /// Blocks until the close finishes. Completion is always delivered through dispatcher
        /// callbacks, so waiting on the dispatcher thread while it is still pending would never
        /// return; that case throws instead.
        /// </summary>
        public void EndClose(IAsyncResult asyncResult)
        {
            var manualAsyncResult = (ManualAsyncResult<bool>)asyncResult;

            if (!manualAsyncResult.IsCompleted && _dispatcher.CheckAccess())
            {
                throw new System.InvalidOperationException("It is illegal to wait for the completion of uip window closing on UI thread.");
            }

            manualAsyncResult.AsyncWaitHandle.WaitOne();

            bool autoRefresh = manualAsyncResult.Result;
        }

        /// <summary>
        /// No duplicate check: each BeginClose adds its own callback.
        /// </summary>
        private void RegisterClosedCallback(Action<Exception> uipClosedCallback)
        {
            _uipClosedCallbacks.Add(uipClosedCallback);
        }

        /// <summary>
        /// The list is copied and cleared before invoking, so callbacks that register new ones are
        /// kept for the next close instead of being run or lost in this loop.
        /// </summary>
        private void InvokeRegisteredClosedFinishedCallbacks(Exception exception)
        {
            var uipClosedCallbacks = _uipClosedCallbacks.ToList();
            _uipClosedCallbacks.Clear();
            _closeRequested = false;

            foreach (var registeredCallback in uipClosedCallbacks)
            {
                registeredCallback(exception);
            }
        }

        #endregion close management

        #region properties changement

        public InvokeId InvokeId
        {
            get { return _invokeId; }
        }

        public Guid FunctionId
        {
            get { return _functionId; }
        }

        public Context Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Empty string until startup info has been received.
        /// </summary>
        public string Title
        {
            get { return _uipStartupInfo != null ? _uipStartupInfo.Title : String.Empty; }
        }

        public bool IsModal
        {
            get { return _isModal; }
        }

        /// <summary>
        /// Only usable on the dispatcher thread. The value is always stored, but it is sent to the
        /// host only while the UIP is operational; earlier, ShowUip passes the stored value.
        /// </summary>
        public TraceEventTypes TraceLevel
        {
            get
            {
                _dispatcher.VerifyAccess();
                return _traceLevel;
            }
            set
            {
                _dispatcher.VerifyAccess();
                _traceLevel = value;
                if (_uipState == UipState.UipOperatinal)
                {
                    SetTraceLevel(value);
                }
            }
        }

        /// <summary>
        /// Fire-and-forget: errors from the Begin or End call are traced and not reported to the
        /// setter's caller.
        /// </summary>
        private void SetTraceLevel(TraceEventTypes value)
        {
            try
            {
                _uipServiceCallbackProxy.BeginSetTraceLevel(value,
                                                    ar => _dispatcher.BeginInvoke((Action)(() =>
                                                        {
                                                            try
                                                            {
                                                                _uipServiceCallbackProxy.EndSetTraceLevel(ar);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                TraceError("Error occured while setting UIP trace level. Exception:" + ex.Message, ex);
                                                            }
                                                        })), null);
            }
            catch (Exception ex)
            {
                TraceError("Error occured while setting UIP trace level. Exception:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Derived from State; StatusChanged fires only when the mapped status changes. For
        /// example, None to UipStartupInfoReceived maps None to None, so no event fires.
        /// </summary>
        public UipStatus Status
        {
            get
            {
                _dispatcher.VerifyAccess();
                return _uipStatus;
            }
            private set
            {
                if (_uipStatus != value)
                {
                    _uipStatus = value;
                    RaiseUipStatusChanged();
                }
            }
        }

        /// <summary>
        /// The getter checks for dispatcher access; the setter does not, but it updates Status
        /// whenever the state actually changes.
        /// </summary>
        private UipState State
        {
            get
            {
                _dispatcher.VerifyAccess();
                return _uipState;
            }
            set
            {
                if (_uipState != value)
                {
                    _uipState = value;
                    Status = UipStatusFromUipState(_uipState);
                }
            }
        }

        public IDeviceAccess DeviceAccess
        {
            get { return _uipStartupInfo != null ? _uipStartupInfo.DeviceAccess : null; }
        }

        public ServiceHost UipServiceHost
        {
            get { return _serviceHost; }
        }

        public Process UipHostProcess
        {
            get { return _uipHostProcess; }
        }

        #endregion properties changed

        #region events

        public event EventHandler StatusChanged;
        public event EventHandler UipCrashed;

        private void RaiseUipStatusChanged()
        {
            if (StatusChanged != null)
                StatusChanged(this, EventArgs.Empty);
        }

        private void NotifyUipCrashed()
        {
            if (UipCrashed != null)
                UipCrashed(this, EventArgs.Empty);
        }

        #endregion events

        public IUipInfo UipInfo
        {
            get { return this; }
        }

        public IntPtr WindowHandle
        {
            get { return _uipWindowHandle; }
        }

        #region state management

        /// <summary>
        /// Members follow the lifecycle in order. Allowed transitions are enforced by the Enter
        /// methods below, except Doomed, which can be entered from anywhere.
        /// </summary>
        private enum UipState
        {
            None,
            UipStartupInfoReceived,
            UipServiceListening,
            HostProcessStarted,
            HostProcessConnectTimeout,
            HostProcessConnectedToUipService,
            UipHostWindowCreated,
            UipOperatinal,
            HostProcessDisconnectingFromUipService,
            HostProcessDisconnectedFromUipService,
            UipServiceClosed,
            Doomed
        };

        /// <summary>
        /// EnsureExpectedState reads through the State getter, so it also throws when it is called
        /// off the dispatcher thread.
        /// </summary>
        private void EnterUipStartupInfoReceivedState(UipStartupInfo uipStartupInfo)
        {
            EnsureExpectedState(UipState.None);
            _uipStartupInfo = uipStartupInfo;
            // The or keeps a modal request from the caller even when the startup info does not
            // require modal UI.
            _isModal |= uipStartupInfo.RequiresModalUi;
            State = UipState.UipStartupInfoReceived;
        }

        private void EnterUipServiceListeningState(UipServiceHostBase serviceHost)
        {
            EnsureExpectedState(UipState.UipStartupInfoReceived);
            _serviceHost = serviceHost;
            State = UipState.UipServiceListening;
        }

        private void EnterHostProcessStartedState(Process uipHostProcess)
        {
            EnsureExpectedState(UipState.UipServiceListening);
            _uipHostProcess = uipHostProcess;
            State = UipState.HostProcessStarted;
        }

        private void EnterHostProcessConnectTimeoutState()
        {
            EnsureExpectedState(UipState.HostProcessStarted);
            State = UipState.HostProcessConnectTimeout;
        }

        private void EnterHostProcessConnectedToUipServiceState(IUipServiceCallbackContract uipServiceCallbackProxy)
        {
            EnsureExpectedState(UipState.HostProcessStarted);
            // Exit events are enabled only once the host has connected, so a crash before this
            // point is caught by the connect timeout instead.
            _uipServiceCallbackProxy = new FaultHandledUipServiceCallbackProxy(uipServiceCallbackProxy);
            _uipHostProcess.EnableRaisingEvents = true;
            _uipHostProcess.Exited += UipHostProcessOnExited;
            State = UipState.HostProcessConnectedToUipService;
        }

        private void EnterUipHostWindowCreatedState()
        {
            EnsureExpectedState(UipState.HostProcessConnectedToUipService);
            State = UipState.UipHostWindowCreated;
        }

        private void EnterUipOperationalState()
        {
            EnsureExpectedState(UipState.UipHostWindowCreated);
            State = UipState.UipOperatinal;
        }

        /// <summary>
        /// Teardown may start from any state once the host is connected, before the window exists
        /// or after it is operational.
        /// </summary>
        private void EnterHostProcessDisconnectingFromUipServiceState()
        {
            EnsureAllowedState(UipState.HostProcessConnectedToUipService, UipState.UipHostWindowCreated, UipState.UipOperatinal);
            State = UipState.HostProcessDisconnectingFromUipService;
        }

        private void EnterHostProcessDisconnectedFromUipServiceState()
        {
            EnsureAllowedState(UipState.HostProcessDisconnectingFromUipService);
            State = UipState.HostProcessDisconnectedFromUipService;
        }

        /// <summary>
        /// Allowed after an early failure, a connect timeout, a normal disconnect or doom. For
        /// example, a failure in StartUip moves None straight to UipServiceClosed.
        /// </summary>
        private void EnterUipServiceClosedState()
        {
            EnsureAllowedState(UipState.None, UipState.UipStartupInfoReceived, UipState.UipServiceListening, UipState.HostProcessDisconnectedFromUipService, UipState.HostProcessConnectTimeout, UipState.Doomed);
            State = UipState.UipServiceClosed;
        }

        /// <summary>
        /// Unconditional, so failure paths can always reach a state that permits closing.
        /// </summary>
        private void EnterDoomedState()
        {
            State = UipState.Doomed;
        }

        /// <summary>
        /// Traces the current and expected state, then throws AccessingUipInWrongState, which
        /// callers turn into teardown or rethrow.
        /// </summary>
        private void EnsureExpectedState(UipState expectedState)
        {
            if (State == expectedState) return;

            TraceError("Running Uip in unexpected state " + State.ToString() + " expected state" + expectedState.ToString());
            throw new UiEngineException(UiEngineErrorCode.AccessingUipInWrongState);
        }

        /// <summary>
        /// Checks the raw field, so unlike EnsureExpectedState it does not check dispatcher access
        /// unless the check fails and the trace reads State.
        /// </summary>
        private void EnsureAllowedState(params UipState[] allowedStates)
        {
            if (allowedStates.Contains(_uipState)) return;

            List<string> stateStrings = new List<string>();
            for (int i = 0; i < allowedStates.Length; i++)
            {
                stateStrings.Add(allowedStates[i].ToString());
            }
            TraceError("Running Uip in unexpected state " + State.ToString() + " allowed states:" + String.Join(", ", stateStrings.ToArray()));
            throw new UiEngineException(UiEngineErrorCode.AccessingUipInWrongState);
        }

        /// <summary>
        /// Process.Exited is raised off the dispatcher, so the check is posted. Only an exit while
        /// the window is created or operational counts as a crash: a callback to raise UipCrashed
        /// is queued and teardown runs with a UipCrashed exception. Exits in other states are
        /// ignored here.
        /// </summary>
        private void UipHostProcessOnExited(object sender, EventArgs eventArgs)
        {
            //  exited in unexpected situation?
            _dispatcher.BeginInvoke((Action)(() =>
            {
                if (_uipState == UipState.UipHostWindowCreated || _uipState == UipState.UipOperatinal)
                {
                    TraceError("UipHostProcess crashed with Exit Code: " + _uipHostProcess.ExitCode);
                    RegisterClosedCallback(ex => NotifyUipCrashed());
                    var uipCrashedException = new UiEngineException(UiEngineErrorCode.UipCrashed);
                    HandleHostProcessDisonnectingOnDispatcher(uipCrashedException);
                }
            }));
        }

        #endregion state management

        /// <summary>
        /// Collapses the detailed states into the public status. A connect timeout already counts
        /// as Disposed, and any unlisted value maps to None.
        /// </summary>
        private UipStatus UipStatusFromUipState(UipState uipState)
        {
            switch (uipState)
            {
                case UipState.None:
                case UipState.UipStartupInfoReceived:
                case UipState.UipServiceListening:
                case UipState.HostProcessStarted:
                case UipState.HostProcessConnectedToUipService:
                    return UipStatus.None;
                case UipState.UipHostWindowCreated:
                    return UipStatus.Created;
                case UipState.UipOperatinal:
                    return UipStatus.Operational;
                case UipState.HostProcessDisconnectingFromUipService:
                case UipState.HostProcessDisconnectedFromUipService:
                    return UipStatus.Deactivating;
                case UipState.HostProcessConnectTimeout:
                case UipState.UipServiceClosed:
                case UipState.Doomed:
                    return UipStatus.Disposed;
                default:
                    return UipStatus.None;
            }
        }

        #region trace

        /// <summary>
        /// The host-supplied tracer receives only the message, at Error level, and its own failures
        /// are caught and noted. The System.Diagnostics.Trace line is always written, with a
        /// millisecond timestamp and the full exception text appended when one is given.
        /// </summary>
        internal void TraceError(string message, Exception exception = null)
        {
            if (_uipManager.DefaultUipManagerClientSite.Trace != null)
            {
                try
                {
                    _uipManager.DefaultUipManagerClientSite.Trace
                        .TraceEvent(TraceEventTypes.Error, string.Empty, message);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + " Failed to trace message using host supplied tracing API. Exception: " + ex.Message);
                }
            }

            if (exception != null)
            {
                message = message + Environment.NewLine + exception.ToString();
            }
            System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + " " + message);
        }

        #endregion trace
    }
}
