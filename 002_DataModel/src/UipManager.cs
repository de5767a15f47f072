namespace Fdi.Ui
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Remoting.Messaging;
    using System.Windows.Threading;
    using Fdi.Ui.Common;
    using Fdi.Ui.Common.Utilities;
    using Fdi.Ui.DefaultUipManager;
    using uFDI.Infrastructure;
    using uFDI.Infrastructure.Datatypes;
    using uFDI.Infrastructure.Dtm.Ui;
    using uFDI.Infrastructure.Frame;

    /// <summary>
    /// A simple UIP manager that manages UIP creation, starting and closing
    /// </summary>
    internal sealed class UipManager : IUipManager
    {
        /// <summary>
        /// Captured from the constructing thread. The Begin methods queue every lookup and change
        /// of _runningUips to it, which keeps the unsynchronized list consistent.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Not thread safe, so access it only on the dispatcher thread. An entry stays until
        /// RemoveRunningUip is called. Until then a deactivating UIP still blocks a new open with
        /// the same function id and context.
        /// </summary>
        private readonly List<RunningUip> _runningUips;

        /// <summary>
        /// Initializes an instance of the <see cref="UipManager"/> class.
        /// </summary>
        /// <param name="uipManagerClientSite">An instance of the <see cref="IDefaultUipManagerClientSite"/> interface
        /// that allows the UIP manager to retrieve additional information from the DTM client.</param>
        /// <param name="windowFactory">A reference to an instance of the <see cref="IDeviceWindowFactory"/> that
        /// allows the UIP manager to instantiate windows and message boxes in the DTM client process.</param>
        /// <param name="uipHostingSettings">Settings control how a UIP is open and host.</param>
        public UipManager(IDefaultUipManagerClientSite uipManagerClientSite, IDeviceWindowFactory windowFactory, UipHostingSettings uipHostingSettings)
        {
            // Only the client site is required, since TraceError dereferences it. A null window
            // factory is stored as is, and null settings are replaced by defaults.
            if (uipManagerClientSite == null)
            {
                throw new ArgumentNullException("uipManagerClientSite");
            }
            DefaultUipManagerClientSite = uipManagerClientSite;
            WindowFactory = windowFactory;
            HostingSettings = uipHostingSettings ?? new UipHostingSettings();
            _runningUips = new List<RunningUip>();
            // Dispatcher.CurrentDispatcher creates a dispatcher for this thread if it has none.
            // Queued open and close work runs only while this thread pumps that dispatcher, so the
            // manager has to be built on the UI thread.
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Gets an instance of the <see cref="IDefaultUipManagerClientSite"/> interface that allows the
        /// UIP manager to retrieve additional information from the DTM client.
        /// </summary>
        internal IDefaultUipManagerClientSite DefaultUipManagerClientSite { get; private set; }

        /// <summary>
        /// Gets an instance of the <see cref="IDeviceWindowFactory"/> interface that allows the
        /// UIP manager to create windows and handle UIP window management.
        /// </summary>
        internal IDeviceWindowFactory WindowFactory { get; private set; }

        /// <summary>
        /// Gets an object that values control on how UIPs are hosted.
        /// </summary>
        internal UipHostingSettings HostingSettings { get; private set; }

        internal void RaiseUnhandledExceptionEvent(Exception unhandledException)
        {
            // With no subscribers the exception is dropped without any trace.
            if (UnhandledException == null)
            {
                return;
            }

            // Passing false reports the exception as not terminating the process.
            var exceptionEventArgs = new UnhandledExceptionEventArgs(unhandledException, false);

            UnhandledException(this, exceptionEventArgs);
        }

        internal void RaiseUipCreatedEvent(IUipInfo uipInfo)
        {
            if (UipCreated != null)
            {
                UipCreated(this, new UipCreatedEventArgs(uipInfo));
            }
        }

        internal void RemoveRunningUip(RunningUip runningUip)
        {
            _runningUips.Remove(runningUip);
        }

        /// <summary>
        /// Begin an asynchronous operation to open a non-modal UIP.
        /// </summary>       
        /// <param name="functionId">The globally unique identifier of the UIP to be opened.</param>
        /// <param name="context">A Dtm.Ui.Context to be passed through to the UIP.</param>
        /// <param name="traceLevel">The trace level for the UIP.</param>
        /// <param name="currentCountry">Represents the country setting of DTM create UIP.</param>
        /// <param name="currentCulture">Represents the culture setting of DTM create UIP.</param>
        /// <param name="asyncCallback">The System.AsyncCallback that will be invoked upon the completion of the operation.</param>
        /// <param name="asyncState">A user-defined object used to restore the context of async operation.</param>
        /// <returns>Return an object that implements IAsyncResult that can be used to retrieve the result of the operation.</returns>
        public IAsyncResult BeginOpenDtmUi(
            Guid functionId,
            Context context,
            TraceEventTypes traceLevel,
            System.Globalization.RegionInfo currentCountry,
            System.Globalization.CultureInfo currentCulture,
            AsyncCallback asyncCallback,
            object asyncState)
        {
            // Validated synchronously on the caller's thread, so this throws directly instead of
            // failing the returned IAsyncResult.
            if (functionId == Guid.Empty)
            {
                throw new FdiUnexpectedErrorException("functionId can not be Empty.");
            }          
            // Returned before the lookup runs. The lambda below, or the new RunningUip, completes
            // it later on the dispatcher thread.
            var asyncOpenDtmUiOperation = new ManualAsyncResult<IUipInfo>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
                            {
                                // A UIP is identified by function id plus context, compared with
                                // the == operator of Context. Queued work runs in order, so a
                                // second request queued after this one sees the entry added below.
                                RunningUip runningUip = _runningUips.Find(u => u.FunctionId == functionId && u.Context == context);
                                if (runningUip != null)
                                {
                                    if (runningUip.IsModal)
                                    {
                                        // A modal UIP is already running, but the caller will not wait for the completion of modal execution so an error is returned.
                                        asyncOpenDtmUiOperation.ReportFailure(new FdiAlreadyOpenedModalException("The requested UIP is already opended in modal operation mode"));
                                        return;
                                    }

                                    UipStatus uipStatus = runningUip.Status;

                                    switch (uipStatus)
                                    {
                                        case UipStatus.None:
                                        case UipStatus.Created: // the UIP instance is not operational yet, simply return it.
                                            asyncOpenDtmUiOperation.ReportCompletion(runningUip);

                                            break;
                                        case UipStatus.Operational: // bring the UIP to front
                                            ActivateUip(runningUip, asyncOpenDtmUiOperation);
                                            break;
                                        // A UIP on its way out is not reopened. Its entry still
                                        // blocks a fresh instance until it is removed from the
                                        // list.
                                        case UipStatus.Deactivating:
                                        case UipStatus.Deactivated:
                                        case UipStatus.Disposed:
                                            asyncOpenDtmUiOperation.ReportFailure(
                                                new UiEngineException(UiEngineErrorCode.UnableToActivateNonOperationalUip));
                                            break;
                                        default:
                                            break;
                                    }
                                    return;
                                }
                                
                                var invokeId = new InvokeId();
                                // The new entry receives the async result and isModal false. This
                                // lambda does not complete the operation, so completion is left to
                                // RunningUip.
                                runningUip = new RunningUip(asyncOpenDtmUiOperation, functionId, invokeId, context, currentCountry, currentCulture, traceLevel, false, this, _dispatcher);

                                // Added only after construction returns, so a later request in the
                                // queue finds this instance instead of starting another.
                                _runningUips.Add(runningUip);
                            }));

            return asyncOpenDtmUiOperation;
        }

        /// <summary>
        /// Waits for the pending asynchronous UIP opening to finish.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult that represents the UIP opening status.</param>
        /// <returns>A <see cref="IUipInfo"/> object that represents information about the opened UIP.</returns>
        /// <remarks>
        /// The EndOpenUip waits for an existing asynchronous to complete before returning.
        /// </remarks>
        public IUipInfo EndOpenDtmUi(IAsyncResult asyncResult)
        {
            var asyncOpenDtmUiOperation = (ManualAsyncResult<IUipInfo>)asyncResult;
            // Completion is posted to this same dispatcher, so blocking here on its thread would
            // prevent that work from ever running. Waiting on the UI thread is allowed only when
            // the operation has already completed.
            if (!asyncOpenDtmUiOperation.IsCompleted && _dispatcher.CheckAccess())
            {
                // IAsyncResult.AsyncWaitHandle is not signaled here: we would block on the UI thread
                throw new System.InvalidOperationException("It is illegal to wait for the completion of opening an UIP on UI thread.");
            }

            asyncOpenDtmUiOperation.AsyncWaitHandle.WaitOne();
            return asyncOpenDtmUiOperation.Result;
        }

        /// <summary>
        /// Begin an asynchronous operation to open a modal UIP.
        /// </summary>       
        /// <param name="functionId">The globally unique identifier of the UIP to be opened.</param>
        /// <param name="context">A Dtm.Ui.Context to be passed through to the UIP.</param>
        /// <param name="traceLevel">The trace level for the UIP.</param>
        /// <param name="currentCountry">Represents the country setting of DTM create UIP.</param>
        /// <param name="currentCulture">Represents the culture setting of DTM create UIP.</param>
        /// <param name="asyncCallback">The System.AsyncCallback that will be invoked upon the completion of the operation.</param>
        /// <param name="asyncState">A user-defined object used to restore the context of async operation.</param>
        /// <returns>Return an object that implements IAsyncResult that can be used to retrieve the result of the operation.</returns>
        public IAsyncResult BeginOpenDtmUiModal(
            Guid functionId,
            Context context,
            TraceEventTypes traceLevel,
            System.Globalization.RegionInfo currentCountry,
            System.Globalization.CultureInfo currentCulture,
            AsyncCallback asyncCallback,
            object asyncState)
        {
            if (functionId == Guid.Empty)
            {
                throw new FdiUnexpectedErrorException("functionId can not be Empty.");
            }

            var asyncOpenDtmUiOperation = new ManualAsyncResult<IUipInfo>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(new Action(() =>
            {
                // A modal request rejects any existing entry, whether modal or not and in any
                // status, including one that is deactivating.
                RunningUip runningUip = _runningUips.Find(u => u.FunctionId == functionId && u.Context == context);
                if (runningUip != null)
                {
                    if (runningUip.IsModal)
                    {
                        // A modal UIP is already running, but the caller will not wait for the completion of modal execution so an error is returned.
                        asyncOpenDtmUiOperation.ReportFailure(new FdiAlreadyOpenedModalException("The requested UIP is already opended in modal operation mode"));
                        return;
                    }

                    // A non-modal UIP is already running, but the caller expects a modal execution so an error is returned.
                    asyncOpenDtmUiOperation.ReportFailure(new FdiAlreadyOpenedNonModalException("The requested UIP is already opended in non modal operation mode."));
                    return;                    
                }

                var invokeId = new InvokeId();
                // Same as the non-modal path except that isModal is true.
                runningUip = new RunningUip(asyncOpenDtmUiOperation, functionId, invokeId, context, currentCountry, currentCulture, traceLevel, true, this, _dispatcher);

                _runningUips.Add(runningUip);
            }));

            return asyncOpenDtmUiOperation;
        }

        /// <summary>
        /// Waits for the pending asynchronous UIP modal opening operation to finish.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult that represents the UIP opening modal status.</param>
        /// <remarks>
        /// The EndOpenUip waits for an existing asynchronous to complete before returning.
        /// </remarks>
        public void EndOpenDtmUiModal(IAsyncResult asyncResult)
        {
            var asyncOpenDtmUiOperation = (ManualAsyncResult<IUipInfo>)asyncResult;
            if (!asyncOpenDtmUiOperation.IsCompleted && _dispatcher.CheckAccess())
            {
                // IAsyncResult.AsyncWaitHandle is not signaled here: we would block on the UI thread
                throw new System.InvalidOperationException("It is illegal to wait for the completion of opening an UIP on UI thread.");
            }

            asyncOpenDtmUiOperation.AsyncWaitHandle.WaitOne();
            var result = asyncOpenDtmUiOperation.Result;
        }

        /// <summary>
        /// Closes a running UIP instance.
        /// </summary>
        /// <remarks>
        /// The running UIP identified by <paramref name="invokeId"/> is closed asynchronously on the UI thread.
        /// </remarks>
        public IAsyncResult BeginCloseDtmUi(InvokeId invokeId, AsyncCallback asyncCallback, object asyncState)
        {

            // Checked on the caller's thread, so a null id throws directly rather than through the
            // returned operation.
            if (invokeId == null)
            {
                throw new System.ArgumentNullException("invokeId");
            }

            var closeDtmUiAsyncOperation = new ManualAsyncResult<bool>(asyncCallback, asyncState);
            _dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // An unknown id, including one already closed and removed, completes with
                    // false and no error.
                    RunningUip runningUip = _runningUips.Find(u => u.InvokeId == invokeId);
                    if (runningUip == null)
                    {
                        closeDtmUiAsyncOperation.ReportCompletion(false);
                        return;
                    }
                    // Success also reports false, so the bool does not tell the outcome. Only a
                    // failure, carried as the exception, does.
                    runningUip.BeginClose(
                            ar =>
                            {
                                
                                // Errors from EndClose are passed into the returned operation
                                // instead of escaping the close callback.
                                try
                                {
                                    runningUip.EndClose(ar);
                                    closeDtmUiAsyncOperation.ReportCompletion(false);
                                }
                                catch (Exception exception)
                                {
                                    closeDtmUiAsyncOperation.ReportFailure(exception);
                                }
                            }, null);
                }));

            return closeDtmUiAsyncOperation;
        }

        /// <summary>
        /// Waits for the pending asynchronous UIP closing to finish.
        /// </summary>
        /// <param name="asyncResult">The IAsyncResult that represents the UIP closing status.</param>
        public void EndCloseDtmUi(IAsyncResult asyncResult)
        {
            var closeDtmUiAsyncOperation = (ManualAsyncResult<bool>)asyncResult;
            // Same rule as opening: no blocking wait on the dispatcher thread while the close is
            // still queued there.
            if (!closeDtmUiAsyncOperation.IsCompleted && _dispatcher.CheckAccess())
            {
                // IAsyncResult.AsyncWaitHandle is not signaled here: we would block on the UI thread
                throw new System.InvalidOperationException("It is illegal to wait for the completion of closing an UIP on UI thread.");
            }

            closeDtmUiAsyncOperation.AsyncWaitHandle.WaitOne();
            var result = closeDtmUiAsyncOperation.Result;
        }

        /// <summary>
        /// This event is raised when an UIP instance is created.
        /// </summary>
        public event EventHandler<UipCreatedEventArgs> UipCreated;

        /// <summary>
        /// This event is raised when an UIP encounters an unhandled exception.
        /// </summary>
        public event UnhandledExceptionEventHandler UnhandledException;
        
        /// <summary>
        /// A failure in either BeginActivate or EndActivate ends in ReportFailure, so the open
        /// operation is completed on every path through here.
        /// </summary>
        private void ActivateUip(RunningUip runningUip, ManualAsyncResult<IUipInfo> asyncOpenDtmUiOperation)
        {
            try
            {
                runningUip.UipServiceCallbackProxy.BeginActivate(ar =>
                {
                    try
                    {
                        runningUip.UipServiceCallbackProxy.EndActivate(ar);
                        asyncOpenDtmUiOperation.ReportCompletion(runningUip);
                    }
                    catch (Exception ex)
                    {
                        TraceError("Error occured while activating uip. Exception:" + ex.Message);
                        asyncOpenDtmUiOperation.ReportFailure(ex);
                    }
                }, null);

            }
            catch (Exception ex)
            {
                TraceError("Error occured while activating uip. Exception:" + ex.Message);
                asyncOpenDtmUiOperation.ReportFailure(ex);
            }
        }

        /// <summary>
        /// Exceptions from the trace sink are swallowed so that tracing can never replace the error
        /// being reported.
        /// </summary>
        private void TraceError(string message)
        {
            if (DefaultUipManagerClientSite.Trace != null)
            {
                try
                {
                    DefaultUipManagerClientSite.Trace.TraceEvent(TraceEventTypes.Error, "UipManager", message);
                }
                catch (Exception) { }
                   
            }
        }
    }
}
