using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Fdi.Ui;
using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.Properties;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.PendingAction;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.Presentation
{
    /// <summary>
    /// Class to deal with the <see cref="PendingAction"/>.
    /// <para>
    /// Tried to design <see cref="PendingAction"/>
    /// also derived from <see cref="IPendingActionDialog"/> (GeneralDialog in Standard).
    /// But to do so we should accept any kinds (depends on the host side)
    /// of <see cref="IMethodCallTrackingHandle"/> asynchronous instance to track
    /// the completion with.
    /// However in this UI Renderer we are only able to accept our own
    /// <see cref="ManualAsyncResult{T}"/> instance, which is designed to be as less
    /// coupled as possible with the host's asynchronous pattern implementation.
    /// We decided to not break the lighter-coupling approach
    /// to host and not make <see cref="PendingAction"/> implement
    /// <see cref="IPendingActionDialog"/>.
    /// </para>
    /// </summary>
    internal sealed class PendingAction : IPendingAction
    {
        /// <summary>
        /// Represents the state of the window which is from creation to closing.
        /// </summary>
        private enum WindowState
        {
            /// <summary>
            /// A window is created.
            /// </summary>
            Created,
            /// <summary>
            /// A window is showed and an action is processed.
            /// </summary>
            Operating,
            /// <summary>
            /// A window is Closed completely.
            /// </summary>
            Closed
        }

        private readonly Dispatcher _dispatcher;
        private readonly IUidRendererState _rendererState;
        private readonly Action<bool> _executionCompletedCallback;

        /// <summary>
        /// Is used to indicate the state of this pending action window.
        /// </summary>
        private WindowState _state;

        /// <summary>
        /// Indicate whether the abortion of this window was requested.
        /// </summary>
        private bool _cancelRequested;

        /// <summary>
        /// Indicate whether the closing of this window was requested.
        /// </summary>
        private bool _closeRequested;

        /// <summary>
        /// Indicate whether abort requested from host.
        /// Then necessary operations would be peformed when the next action request uid is retrieved.
        /// If aborting notification is received,
        /// then no matter whether the current pending action finishes or not, 
        /// the result will be set to false when notified my host.
        /// </summary>
        private bool _abortingNotificationReceived;

        /// <summary>
        /// The <see cref="DelegateCommand"/> to "Abort" the current action request.
        /// </summary>
        private readonly DelegateCommand _abortCommand;

        /// <summary>
        /// The ViewModel class of this pending action dialog.
        /// </summary>
        private readonly PendingActionViewModel _pendingActionViewModel;

        /// <summary>
        /// The <see cref="IView"/> of the ViewModel <see cref="_pendingActionViewModel"/>.
        /// </summary>
        private readonly FrameworkElement _pendingActionView;

        /// <summary>
        /// The concrete dialog that presents the overall GUI frame of <see cref="PendingAction"/>.
        /// The <see cref="_pendingActionView"/> above will be associated to this dialog instance.
        /// </summary>
        private readonly IPendingActionDialog _pendingActionDialog;

        /// <summary>
        /// The event handle that is raised when user aborted the UIFrame.
        /// </summary>
        public event EventHandler AbortRequestedByUser;

        /// <summary>
        /// Initializes a new instance of the <see cref="PendingAction"/> class.
        /// </summary>
        /// <param name="rendererState">The internal renderer state.</param>
        /// <param name="newPendingActionDialog">Pending action dialog.</param>
        /// <param name="titleOfPendingActionWindow">The title of the pending action window.</param>
        /// <param name="help">The help information.</param>
        /// <param name="executionCompletedCallback">Action to be called on the execution of pending action window is completed.</param>
        public PendingAction(IUidRendererState rendererState, IPendingActionDialog newPendingActionDialog, string titleOfPendingActionWindow, string help, Action<bool> executionCompletedCallback)
        {
            _dispatcher = rendererState.Dispatcher;
            _rendererState = rendererState;
            _executionCompletedCallback = executionCompletedCallback;

            _pendingActionDialog = newPendingActionDialog;
            // Abort state belongs to one instance. Since each action gets a new PendingAction,
            // abort state never carries over to the next action.
            _abortingNotificationReceived = false;

            this._abortCommand = new DelegateCommand(
                param =>
                {
                    TryToCancelAction();
                },
                param =>
                {
                    // The abort command is enabled only until the host sends an aborting
                    // notification or the user has already cancelled. Code that changes either
                    // flag calls FireCanExecuteChanged.
                    return !this._abortingNotificationReceived && !this._cancelRequested;
                });

            // Create the viewModel based on the dialog and associate the newly created command to it.
            this._pendingActionViewModel = new PendingActionViewModel(_rendererState, this._abortCommand, titleOfPendingActionWindow, help);

            // Create the UI (IView) corresponding to the viewModel which was just created above
            // and set this view to the pending action dialog.
            _pendingActionView = rendererState.ViewFactory.CreatePendingActionView(_pendingActionViewModel);
            // A missing view is only traced; construction continues.
            if (_pendingActionView == null) TraceError("Failed to create pending action view.");

            // Title writes through to the host dialog, and a null title becomes empty.
            Title = titleOfPendingActionWindow ?? string.Empty;
            ToolTip = help;

            // Label and Help changes on the view model keep the dialog title and tooltip in sync.
            _pendingActionViewModel.PropertyChanged += OnPendingActionViewModelPropertyChanged;

            _state = WindowState.Created;
            _cancelRequested = false;
            _closeRequested = false;
        }

        /// <summary>
        /// Method that is called on <see cref="PendingActionViewModel.PropertyChanged"/>
        /// </summary>
        /// <param name="sender">The object that is invoking this method.</param>
        /// <param name="args">The arguments of the event.</param>
        private void OnPendingActionViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Label")
            {
                Title = _pendingActionViewModel.Label;
            }
            else if (args.PropertyName == "Help")
            {
                ToolTip = _pendingActionViewModel.Help;
            }
        }

        #region Implementation of IPendingAction
        /// <summary>
        /// Gets the title of the dialog.
        /// </summary>
        public string Title
        {
            get
            {
                return this._pendingActionDialog.Title;
            }

            private set
            {
                this._pendingActionDialog.Title = value;
            }
        }

        /// <summary>
        /// Gets the tool tip message.
        /// </summary>
        public object ToolTip { get; private set; }

        /// <summary>
        /// Show the pending action window, and wait until the first AbortView is displayed.
        /// </summary>
        /// <exception cref="UiEngineException">If the pending action window has been closed.</exception>
        /// <exception cref="UiEngineException">If the pending action window state is abnormal.</exception>
        public void ShowPendingActionWindow()
        {
            // VerifyAccess throws when called off the dispatcher thread, so callers from other
            // threads must post here.
            _dispatcher.VerifyAccess();

            switch (_state)
            {
                // Created to Operating is the only transition into Operating, and the state is set
                // before ShowDialog is called. Repeated calls while Operating do nothing.
                case WindowState.Created:
                    // Show the pending action window and wait until the first AbortView is displayed.
                    _state = WindowState.Operating;
                    // The completion callback passed here is empty. The end of the window is
                    // reported through ActionExecutionFinished and BeginClose instead.
                    _pendingActionDialog.ShowDialog(_pendingActionView, (Action)(() => { }));
                    break;

                case WindowState.Operating:
                    // Do nothing, because dialog was shown.
                    break;

                case WindowState.Closed:
                    // Try to show the Closed window.
                    throw new UiEngineException(UiEngineErrorCode.PendingActionWindowClosed);

                default:
                    // Unexpected error.
                    throw new UiEngineException(UiEngineErrorCode.UnexpectedErrorOccured);
            }
        }

        /// <summary>
        /// The action execution was finished.
        /// Close the pending action window by invoking 
        /// <see cref="IPendingActionDialog.BeginClose"/>.
        /// </summary>
        /// <param name="executionSuceeded">
        /// True if the action was executed compleately, False if the execution was aborted.
        /// </param>
        void IPendingAction.ActionExecutionFinished(bool executionSuceeded)
        {
            // This may be called from any thread. It switches to the UI thread before reading
            // _state.
            _dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        switch (_state)
                        {
                            case WindowState.Created:
                            case WindowState.Operating:
                                // PendingActionControl.Close reads this flag. When it is set, a
                                // close completes successfully. When it is not set, the close is
                                // treated as coming from the host, so it cancels the action and
                                // reports PendingActionWindowCancelled.
                                _closeRequested = true;
                                _pendingActionDialog.BeginClose(
                                    asyncResult =>
                                    {
                                        OnPendingActionDialogCloseCompleted(asyncResult, executionSuceeded);
                                    },
                                    null);
                                break;
                            case WindowState.Closed:
                                // When the window is already closed, there is nothing to close, so
                                // completion is reported directly.
                                ReportActionExecutionCompletion(executionSuceeded);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception exception)
                    {
                        // Errors from BeginClose are raised as non-terminating unhandled-exception
                        // events rather than thrown on the dispatcher.
                        _rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(exception, false));
                    }
                }));
        }

        /// <summary>
        /// The callback of <see cref="IPendingActionDialog.EndClose"/>.
        /// </summary>
        /// <param name="asyncResult">
        /// The same <see cref="IAsyncResult"/> instance as which is returned from <see cref="IPendingActionDialog.BeginClose"/>.
        /// </param>
        /// <param name="executionSuceeded">
        /// True if the action was executed compleately, False if the execution was aborted.
        /// </param>
        private void OnPendingActionDialogCloseCompleted(IAsyncResult asyncResult, bool executionSuceeded)
        {
            _dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        _pendingActionDialog.EndClose(asyncResult);
                    }
                    catch (Exception e)
                    {
                        UiEngineException ue = e as UiEngineException;
                        // Host aborted pending action window or user requested to cancel the currently action request.
                        if (ue != null && ue.ErrorCode == UiEngineErrorCode.PendingActionWindowCancelled)
                        {
                            // On PendingActionWindowCancelled, this returns without marking the
                            // window Closed and without reporting completion from here.
                            return;
                        }

                        // Any other close error is only traced. The window is still marked Closed
                        // and completion is still reported.
                        Trace("Fails to close pending action dialog. Exception:" + e.Message);
                    }

                    // On the UI thread, set the state to closed.
                    _state = WindowState.Closed;

                    // Execution is finished, and then the pending action window is closed.
                    ReportActionExecutionCompletion(executionSuceeded);
                }));
        }

        /// <summary>
        /// Report action execution completion to faciliator.
        /// </summary>
        /// <param name="executionSuceeded">
        /// True if the action was executed compleately, False if the execution was aborted.
        /// </param>
        private void ReportActionExecutionCompletion(bool executionSuceeded)
        {
            if (executionSuceeded && _abortingNotificationReceived)
            {
                Trace("IPendingAction.ExecutionFinished with succeeded argument 'true' even though Pending action received AbortingNotification -PendingAction considered as failed.");
            }

            // An aborting notification overrides success. For example, executionSuceeded true with
            // a notification received reports false to the controller.
            _executionCompletedCallback(executionSuceeded && !_abortingNotificationReceived);
        }

        private void Trace(string message)
        {
            if (_rendererState.Trace != null)
            {
                _rendererState.Trace.TraceEvent(TraceEventTypes.Information, string.Empty, message);
            }
        }

        private void TraceError(string message)
        {
            if (_rendererState.Trace != null)
            {
                _rendererState.Trace.TraceEvent(TraceEventTypes.Error, string.Empty, message);
            }
        }
        #endregion

        #region Implementation of IAction
        /// <summary>
        /// Asynchronous handling of the current action request uid.
        /// <para>
        /// Start rendering the requested UI by invoking PendingActionViewModel.HandleActionRequest.
        /// </para>
        /// </summary>
        /// <param name="actionRequestUid">The action request uid to handle.</param>
        /// <param name="editContext">The current editcontext.</param>
        /// <param name="traceLevel">The trace level.</param>
        /// <param name="context">The context.</param>
        /// <param name="customViewFactory">The custom view factory.</param>
        /// <param name="asyncCallback">The async callback.</param>
        /// <param name="asyncState">The async callback.</param>
        /// <returns>An AsyncResult instance that wraps the asynchronous operation of this method.</returns>
        public IAsyncResult BeginHandleActionRequest(string actionRequestUid, IEditContext editContext, TraceEventTypes traceLevel, Context context, ViewsFactory customViewFactory, AsyncCallback asyncCallback, object asyncState)
        {
            // Both steps are posted in order to the same dispatcher, so the window is made visible
            // before the request is handled. The ManualAsyncResult is returned before either step
            // runs.
            ManualAsyncResult<string> asyncResult = new ManualAsyncResult<string>(asyncCallback, asyncState);

            // Make sure that a pending action window is showed on UI thread.
            _dispatcher.BeginInvoke(
                new Action(() => 
                    {
                        EnsurePendingActionWindow(asyncResult);
                    }));

            // Handle a new action request on UI thread.
            _dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        HandlePendingActionRequest(asyncResult, actionRequestUid, editContext, traceLevel, context, customViewFactory);
                    }));

            return asyncResult;
        }

        /// <summary>
        /// Ensure whether the pending action window was created.
        /// After confirmation, set asyncResult.
        /// </summary>
        /// <param name="asyncResult">The asyncResult of current rendering.</param>
        private void EnsurePendingActionWindow(ManualAsyncResult<string> asyncResult)
        {
            switch (_state)
            {
                case WindowState.Created:
                    // The first request on a created window shows it. This is how windows for
                    // non-Method sequences become visible.
                    ShowPendingActionWindow();
                    break;

                case WindowState.Closed:
                    asyncResult.ReportFailure(new UiEngineException(UiEngineErrorCode.PendingActionWindowClosed));
                    break;

                case WindowState.Operating:
                    break;

                default:
                    asyncResult.ReportFailure(new UiEngineException(UiEngineErrorCode.UnexpectedErrorOccured));
                    break;
            }
        }

        /// <summary>
        /// Handle Pending action request uid .
        /// </summary>
        /// <param name="asyncResult">The current renderer's async operation.</param>
        /// <param name="actionRequestUid">The uid read from fdiDll.</param>
        /// <param name="editContext">The editContext of current renderer.</param>
        /// <param name="traceLevel">The trace level of the current renderer.</param>
        /// <param name="context">The context of the current renderer.</param>
        /// <param name="customViewFactory">The custom <see cref="ViewsFactory"/>.</param>
        private void HandlePendingActionRequest(
            ManualAsyncResult<string> asyncResult, 
            string actionRequestUid, 
            IEditContext editContext, 
            TraceEventTypes traceLevel, 
            Context context, 
            ViewsFactory customViewFactory)
        {
            // Read actionRequestUid xml.
            UidLayoutInformation uidLayoutInformation = UidXmlSerializer.Deserialize(_rendererState.DeviceInstanceUiManager.UidSchemaSet, actionRequestUid, _rendererState.ValidateUidInput, _rendererState.Trace);
            // Deserialize yields null for a document it cannot read. The raw uid is included in
            // the failure message.
            if (uidLayoutInformation == null)
            {
                asyncResult.ReportFailure(new InvalidDataException("Invalid action request uid document received. " + actionRequestUid));
                return;
            }
            
            // The action request should match with the ActionRequestT
            ActionRequestT actionRequest = uidLayoutInformation.Item as ActionRequestT;

            // If it is wrong type, report failure of asyncResult and return.
            if (actionRequest == null)
            {
                asyncResult.ReportFailure(new UiEngineException(UiEngineErrorCode.WrongItemInDeviceUidOfActionRequest));
                return;
            }

            // If previous request's uid is AbortingNotification,
            // then the next uid will be not this UID. just return the ConfirmationOfAbortingNotification to host
            if (actionRequest.Item is AbortingNotificationT)
            {
                // AbortingNotification
                if (!this._abortingNotificationReceived)
                {
                    this._abortingNotificationReceived = true;
                    this._abortCommand.FireCanExecuteChanged();
                }

                // Create the conformation uid, and set it to current asyncResult.
                string conformationUid = CreateActionResponseUid(ActionResponseType.AbortingNotificationConfirmation);
                // The aborting notification is answered directly with a confirmation and never
                // reaches the view model, so the displayed request is left as it is.
                asyncResult.ReportCompletion(conformationUid);

                // Complete this round of rendering, host will retrieve result and proceed the process.
                return;
            }

            // Reset cancel requestion if request is not aborting one.
            if (this._cancelRequested)
            {
                // A non-aborting request after a user cancel re-enables the abort button for the
                // new request.
                this._cancelRequested = false;

                // Refresh button status.
                this._abortCommand.FireCanExecuteChanged();
            }

            // Check whether we receive InfoRequestT
            InfoRequestT infoRequestT = actionRequest.Item as InfoRequestT;
            // The prompt is updated in place only when a request is already displayed. Otherwise
            // the info request goes through the view model like a normal request, and it is still
            // confirmed below.
            if (infoRequestT != null && _pendingActionViewModel.CurrentActionRequest != null)
            {
                // As this is info request, we do not call HandleActionRequest of viewModel
                // Thus the rendering process will not be interrupted (remains modal), but information can be updated

                // update informatin on current action request text
                _pendingActionViewModel.CurrentActionRequest.Prompt = infoRequestT.Message;
            }
            else
            {
                // An info request left open is cleared before a real request replaces it.
                if (_pendingActionViewModel.CurrentActionRequest is InfoRequestViewModel)
                {
                    // Wrong state, as we will receive a action request, but previously infoRequest was open
                    _pendingActionViewModel.ResetCurrentActionRequestAndButtons();
                }

                // Let View Model handle the UI rendering
                try
                {
                    // The info request, the completion of asynchronous operation is also processed inside.
                    // This is different from other action request,
                    // because the completion of asynchronous operation of other actions would be processed outside of viewModel.
                    _pendingActionViewModel.HandleActionRequest(asyncResult, actionRequest, editContext, traceLevel, context, customViewFactory);
                }
                catch (Exception e)
                {
                    // View model failures are put into the async result rather than thrown out of
                    // the dispatcher callback.
                    asyncResult.ReportFailure(e);
                    return;
                }
            }

            // If we have received (and are displaying) an infoRequest
            // We set the renderer to return immediately with an error code		
            if (infoRequestT != null)
            {
                // Create the conformation uid, and set it to current asyncResult.
                string conformationUid = InfoRequestViewModel.CreateInfoResponseUidXml();
                // An info request is completed at once with an info response, so the host is not
                // blocked while the message stays displayed.
                asyncResult.ReportCompletion(conformationUid);
            }
        }

        /// <summary>
        /// Create ActionResponse uid.
        /// </summary>
        /// <param name="responseType">The type of response.<see cref="ActionResponseT"/>.</param>
        /// <returns>Action response uid.
        /// <code>
        /// &lt;ActionResponse&gt;
        ///      &lt;Response&gt;
        ///      &lt;/Response&gt;
        /// &lt;/ActionResponse&gt;
        /// </code>
        /// </returns>
        private static string CreateActionResponseUid(ActionResponseType responseType)
        {
            // The kind of response is chosen by ItemElementName. The Response element itself stays
            // empty.
            UidLayoutInformation uidLayoutInformation = new UidLayoutInformation()
            {
                Item = new ActionResponseT()
                {
                    Item = new ResponseT(),
                    ItemElementName = responseType
                }
            };

            return UidXmlSerializer.Serialize(uidLayoutInformation);
        }

        /// <summary>
        /// Handles the action request.
        /// </summary>
        /// <param name="asyncResult">The asynchronous result.</param>
        /// <returns>The uid string of the action response.</returns>
        public string EndHandleActionRequest(IAsyncResult asyncResult)
        {
            ManualAsyncResult<string> manualAsyncResult = (ManualAsyncResult<string>)asyncResult;
            if (!asyncResult.IsCompleted)
            {
                // Completion is posted to this same dispatcher, so blocking on the UI thread could
                // never finish. In that case this throws instead. Off the UI thread, it blocks
                // until the result is reported.
                if (this._dispatcher.CheckAccess())
                {
                    throw new InvalidOperationException("Action Request has not completed yet. Cannot wait for the thread to complete.");
                }
            }

            manualAsyncResult.AsyncWaitHandle.WaitOne();
            return manualAsyncResult.Result;
        }

        /// <summary>
        /// If current pendingAction's execution has not completed yet, then try to cancel the pending action request.
        /// If <see cref="AbortRequestedByUser"/> has been raised to callback the cancellation of the current ui rendering,
        /// then call <see cref="PendingActionViewModel.CancelCurrentActionRequest"/>
        /// to cancel the cuurent asynchronous result,
        /// which will be then handled by the <see cref="HandlePendingActionRequest"/>
        /// by setting ManualAsyncResult  failure to the ActionHandlerCompletedCallback
        /// </summary>
        internal void TryToCancelAction()
        {
            switch (_state)
            {
                // No window is showing in these states, so a cancel request is ignored.
                case WindowState.Created:
                case WindowState.Closed:
                    // No operation is going on. user won't select cancel while window is not showing
                    break;

                case WindowState.Operating:
                    // Only ignore user request if
                    // If we have already received an aborting notification, user should not be able to cancel
                    // If we already requested cancellation once, just ignore other requests
                    // If no one listens to abortion, then ignore, and continue rendering
                    if (!this._abortingNotificationReceived && !this._cancelRequested && this.AbortRequestedByUser != null)
                    {
                        // The flag is set before the event is raised, so a handler that re-enters
                        // sees the cancellation as already requested.
                        this._cancelRequested = true;

                        // Let host know that user wants to cancel operation
                        this.AbortRequestedByUser(this, EventArgs.Empty);

                        // This will setup AsyncResult,  which will be then handled by the HandleActionRequest
						// where ManualAsyncResult  failure will be set to the ActionHandlerCompletedCallback, 
						// thus the rendering will complete, notifying host, that rendering is complete to do further cleanup
						// asynchronous "UserAbortionCompletedCallback" will be called after the rendering is complete,
						// notifying host, that it can see the data entered
						if (this._pendingActionViewModel.CurrentAsyncResult != null)
						{
							this._pendingActionViewModel.CancelCurrentActionRequest();
						}

						// Disable current "Cancel" button
						_abortCommand.FireCanExecuteChanged();
				
                    }
                    break;
                default:
                    break;
            }            
        }
        #endregion

        #region Implementation of IPendingActionControl
        /// <summary>
        /// The Pending action control class that is returned by the host
        /// as a successful callback to host's call on <see cref="IUidRenderer.BeginRenderUid"/> 
        /// to control the created pending action UI frame.
        /// </summary>
        internal class PendingActionControl : IPendingActionControl
        {
            private PendingAction _pendingAction;
            private Dispatcher _dispatcher;

            /// <summary>
            /// Set the associated <see cref="PendingAction"/> instance.
            /// </summary>
            /// <param name="pendingAction">The <see cref="PendingAction"/> instance to associate with.</param>
            public void SetPendingAction(PendingAction pendingAction)
            {
                this._pendingAction = pendingAction;
                // The dispatcher is copied from the pending action, so BeginClose cannot be used
                // before this call.
                this._dispatcher = this._pendingAction._dispatcher;
            }

            /// <summary>
            /// Begins to close the pending action dialog on the UI thread.
            /// </summary>
            /// <param name="callback">Callback to be called on successful completion.</param>
            /// <param name="asyncState">An state object for the completion of the operation.</param>
            /// <returns>An instance of <see cref="ManualAsyncResult{T}"/> that wraps the asynchronous operation.</returns>
            public IAsyncResult BeginClose(AsyncCallback callback, object asyncState)
            {
                ManualAsyncResult<bool> manualAsyncResult = new ManualAsyncResult<bool>(callback, asyncState);
                this._dispatcher.BeginInvoke(
                    new Action(() =>
                        {
                            Close(manualAsyncResult);
                        }));

                return manualAsyncResult;
            }

            /// <summary>
            /// Ends a pending asynchronous operation.
            /// </summary>
            /// <param name="asyncResult">A reference to the outstanding asynchronous request.</param>
            public void EndClose(IAsyncResult asyncResult)
            {
                ManualAsyncResult<bool> manualAsyncResult = (ManualAsyncResult<bool>)asyncResult;
                if (!manualAsyncResult.IsCompleted)
                {
                    if (this._dispatcher.CheckAccess())
                    {
                        // EndClose does not wait. It refuses to be called on the UI thread while
                        // the close is still outstanding.
                        throw new InvalidOperationException("It is illegal to wait for the completion of pending action dialog closing on UI thread.");
                    }
                }

                _ = manualAsyncResult.Result;
            }

            /// <summary>
            /// Close the pending action dialog on UI thread.
            /// </summary>
            /// <param name="manualAsyncResult">
            /// The result associated with current <see cref="IPendingActionDialog.BeginClose"/> call.
            /// </param>
            private void Close(ManualAsyncResult<bool> manualAsyncResult)
            {
                // Created or Closed means no window is in use, so the close succeeds immediately
                // without touching the view model.
                if (this._pendingAction._state != WindowState.Operating)
                {
                    // While pendingAction is waiting for task, and since PAW has not been created yet, 
                    // BeginClose is considered as successful.
                    manualAsyncResult.ReportCompletion(true);
                    return;
                }

                if (this._pendingAction._pendingActionViewModel.IsExecutingNestedAction)
                {
                    // The window cannot be closed while a nested action handler runs. The failure
                    // leaves it open.
                    manualAsyncResult.ReportFailure(new UiEngineException(UiEngineErrorCode.IllegalPendingActionWindowClosingWhileExecutingNestedActionHandler));
                    return;
                }

                if (this._pendingAction._closeRequested)
                {
                    // If user raised the abort request via the PendingActionViewModel.AbortCommand,
                    // then try to close the currently processing action request.
                    if (this._pendingAction._pendingActionViewModel.CurrentAsyncResult != null)
                    {
                        this._pendingAction._pendingActionViewModel.CancelCurrentActionRequest();
                    }

                    manualAsyncResult.ReportCompletion(true);
                }
                else
                {
                    // The closing of the pending action window was requested by the host.
                    this._pendingAction.TryToCancelAction();
                    // A close that this side did not request cancels the action. The close then
                    // fails with the same error code that OnPendingActionDialogCloseCompleted
                    // returns on.
                    manualAsyncResult.ReportFailure(new UiEngineException(UiEngineErrorCode.PendingActionWindowCancelled));
                }
            }
        }
        #endregion

        #region Show Error messages
        /// <summary>
        /// Called on UI thread by <see cref="IUidRenderer.BeginShowError"/>
        /// passing across AppDomain.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="asyncCallback">The async callback.</param>
        /// <param name="asyncState">The async callback.</param>
        /// <returns>An instance implementing <see cref="IAsyncResult"/>.</returns>
        public IAsyncResult BeginShowError(string errorMessage, AsyncCallback asyncCallback, object asyncState)
        {
            ManualAsyncResult<bool> manualAsyncResult = new ManualAsyncResult<bool>(asyncCallback, asyncState);

            // Make sure that a pending action window is showed on UI thread.
            this._dispatcher.BeginInvoke(
                new Action(() =>
                    {
                        // This uses the same order as BeginHandleActionRequest: the window is
                        // ensured first, and the error is handled second.
                        switch (this._state)
                        {
                            case WindowState.Created:
                                this.ShowPendingActionWindow();
                                break;

                            case WindowState.Closed:
                                manualAsyncResult.ReportFailure(new UiEngineException(UiEngineErrorCode.PendingActionWindowClosed));
                                break;

                            // PendingActionWindow is already opened
                            case WindowState.Operating:
                                break;

                            default:
                                manualAsyncResult.ReportFailure(new UiEngineException(UiEngineErrorCode.UnexpectedErrorOccured));
                                break;
                        }
                    }));

            // Handle a new action request on UI thread.
            this._dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        // Completion is reported by the callback passed to ShowError, not when
                        // ShowError returns.
                        this._pendingActionViewModel.ShowError(errorMessage, () => { manualAsyncResult.ReportCompletion(true); });
                    }
                    catch (Exception ex)
                    {
                        manualAsyncResult.ReportFailure(ex);
                    }
                }));

            return manualAsyncResult;
        }

        /// <summary>
        /// Ends <see cref="BeginShowError"/>. This method is not in use, and can return void. 
        /// Purpose is not to change interface directly.
        /// </summary>
        /// <param name="asyncResult">Asynchronous result to identify result.</param>
        public void EndShowError(IAsyncResult asyncResult)
        {
            ManualAsyncResult<bool> manualAsyncResult = (ManualAsyncResult<bool>)asyncResult;
            if (!asyncResult.IsCompleted)
            {
                if (this._dispatcher.CheckAccess())
                {
                    throw new InvalidOperationException("Action Request has not completed yet. Cannot wait for completion on Ui thread.");
                }
            }

            manualAsyncResult.AsyncWaitHandle.WaitOne();
            manualAsyncResult.Result.ToString(); // to avoid stylecop warnings
        }

        /// <summary>
        /// Cancels <see cref="BeginHandleActionRequest"/> request.
        /// Checks whether PendingActionWindow has already been opened.
        /// </summary>
        /// <param name="asyncResult">Asynchronous result, which has to been canceled.</param>
        public void CancelHandleActionRequest(IAsyncResult asyncResult)
        {
            this._dispatcher.BeginInvoke(
                new Action(() =>
            {
                // If no request is current, cancelling does nothing. The passed asyncResult is not
                // consulted; whatever request the view model currently holds is the one that
                // fails.
                if (this._pendingActionViewModel.CurrentAsyncResult != null)
                {
                    this._pendingActionViewModel.CurrentAsyncResult.ReportFailure(
                        new OperationCanceledException("The asynchronous operation 'HandleActionRequest' of the pending action window was cancelled by the invoker."));

                    this._pendingActionViewModel.ResetCurrentActionRequestAndButtons();
                }
            }));
        }
        #endregion
    }
}
