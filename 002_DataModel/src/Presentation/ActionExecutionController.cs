namespace Fdi.Ui.Presentation {
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;
    using Fdi.Ui.DataModel;
    using Fdi.Ui.Presentation;
    using uFDI.Infrastructure.DeviceAccess;
    using uFDI.Infrastructure.Dtm.Ui;
    using uFDI.Infrastructure.Frame;

    /// <summary>
    /// Class for the execution of actions.
    /// </summary>
    internal sealed class ActionExecutionController
    {
        private readonly IUidRendererState _rendererState;
        private readonly Dispatcher _dispatcher;
        private readonly IEditContext _editContext;
        private readonly Queue<ActionExecutionInfo> _waitingActionSequences;
        private readonly NodeSpecifier _deviceNodeSpecifier;

        /// <summary>
        /// The action sequence, which the current pending action <see cref="PendingAction"/> window 
        /// executes.This is set to null if there is no action sequence under execution.
        /// </summary>
        private ActionExecutionInfo _currentActionSequence;

        /// <summary>
        /// The enumerator of <see cref="_currentActionSequence"/>, which is used to execute or
        /// chain the nested actions within the <see cref="_currentActionSequence"/>.
        /// </summary>
        private IEnumerator<ActionT> _currentActionEnumerator;

        /// <summary>
        /// <para>
        /// Represents whether a <see cref="PendingAction"/> window
        /// might have already been prepared or waiting for ready.
        /// </para>
        /// <para>
        /// For calls of <see cref="ExecuteActionSequence"/>.
        /// Uses this instance variable to control the scheduling of the execution of
        /// an action sequence and keeps it in strict FIFO order.
        /// </para>
        /// </summary>
        /// <remarks>
        /// When action sequence execution was requested via <see cref="ExecuteActionSequence"/>:
        /// <list type="bullet">
        /// <item><b>false</b>: no action sequnece has been processing. Set it to true, and start executing
        /// the pending action sequences.</item>
        /// <item><b>true</b>: Be sure that some other action sequence handling or waiting, so just append the
        /// new sequence at the end of <see cref="_waitingActionSequences"/>.</item>
        /// </list>
        /// </remarks>
        private bool _actionExecutionPending;

        private bool _deviceLocked;

        /// <summary>
        /// Created a new instance of class
        /// <see cref="ActionExecutionController"/>.
        /// </summary>
        /// <param name="rendererState">The internal renderer state.</param>
        /// <param name="editContext">The context that is used for the invocation of actions. Cannot be null.</param>
        public ActionExecutionController(IUidRendererState rendererState, IEditContext editContext)
        {
            this._rendererState = rendererState;
            // The dispatcher is captured once. Every asynchronous continuation in this class is
            // posted to it.
            this._dispatcher = this._rendererState.Dispatcher;
            this._editContext = editContext;
            // An empty node name addresses the device itself. The online flag is fixed here for
            // the lifetime of the controller.
            this._deviceNodeSpecifier = new NodeSpecifier(string.Empty, rendererState.Context == Context.Online);
            this._waitingActionSequences = new Queue<ActionExecutionInfo>();
            this._currentActionSequence = null;
            this._currentActionEnumerator = null;
            this._actionExecutionPending = false;
            this._deviceLocked = false;
        }

        /// <summary>
        /// Schedules a new action sequence for execution, which is executed immediately or
        /// enqueued at the end of <see cref="_waitingActionSequences"/> if any other sequence
        /// of actions is executing.
        /// </summary>
        /// <param name="actionSequence">Information on the sequence of actions to execute.</param>
        public void ExecuteActionSequence(ActionExecutionInfo actionSequence)
        {
            // The flag stays true from the first call until a sequence ends with no continuation
            // and an empty queue. A call that arrives in the meantime is queued rather than
            // started. This includes a call made from inside a completion callback, since the flag
            // is still true then. So sequences run one at a time in strict FIFO order.
            if (this._actionExecutionPending)
            {
                this._waitingActionSequences.Enqueue(actionSequence);
            }
            else
            {
                this._actionExecutionPending = true;
                InvokeActionSequence(actionSequence);
            }
        }

        /// <summary>
        /// Makes the given action sequence the current one and begins to lock the device.
        /// The actions are executed once the lock is acquired (see <see cref="InitLockCompleted"/>).
        /// </summary>
        /// <param name="actionSequence">Actions that are going to be executed.</param>
        private void InvokeActionSequence(ActionExecutionInfo actionSequence)
        {
            // The sequence is stored before the lock is requested, because the lock callbacks and
            // every failure path read its Title and CompletionCallback.
            this._currentActionSequence = actionSequence;

            try
            {
                // The device node is locked before any action runs, and InitLockCompleted carries
                // the sequence on. If this call throws synchronously, the sequence is reported as
                // failed.
                this._editContext.AccessControl.BeginInitLock(this._deviceNodeSpecifier, null, this.InitLockCompleted, null);
            }
            catch (Exception e)
            {
                TraceError("Failed to get lock for executing action " + this._currentActionSequence.Title + ". Exception = " + e.Message);
                this.ReportCompletionAndContinueWithNextActionSequence(false);
            }
        }

        /// <summary>
        /// Called on completion of the device lock. Starts executing the first action of
        /// <see cref="_currentActionSequence"/> on the UI thread.
        /// </summary>
        /// <param name="asyncResult">The result of the init lock operation.</param>
        private void InitLockCompleted(IAsyncResult asyncResult)
        {
            // The lock callback may arrive on any thread. Posting to the dispatcher keeps all
            // controller state on the UI thread.
            this._dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this._editContext.AccessControl.EndInitLock(asyncResult);
                    }
                    catch (Exception e)
                    {
                        TraceError("Failed to get lock for executing action " + this._currentActionSequence.Title + ". Exception = " + e.Message);
                        this.ReportCompletionAndContinueWithNextActionSequence(false);
                        return;
                    }

                    // The flag is set only after EndInitLock succeeded, so completion releases
                    // only a lock that is actually held. A failure before this point ends the
                    // sequence without any exit lock.
                    this._deviceLocked = true;
                    this._currentActionEnumerator = this._currentActionSequence.Actions.GetEnumerator();
                    // An empty action list completes the sequence at once as successful, and the
                    // lock taken for it is still released.
                    if (!this._currentActionEnumerator.MoveNext())
                    {
                        this.ReportCompletionAndContinueWithNextActionSequence(true);
                        return;
                    }

                    this.CreatePendingActionWindowAndInvokeCurrentAction();
                }));
        }

        /// <summary>
        /// If a continuation was provided or another action sequence is waiting, then start handling it by invoking
        /// <see cref="InvokeActionSequence"/> otherwise just unset <see cref="_actionExecutionPending"/>.
        /// </summary>
        /// <param name="continuationActionSequence">
        /// Another action sequence that received <see cref="ActionExecutionInfo.CompletionCallback"/>
        /// decided to continue with instead of the one it received.
        /// </param>
        private void InvokeNextWaitingActionSequence(ActionExecutionInfo continuationActionSequence)
        {
            // A continuation returned by the completion callback runs before anything already
            // queued. _actionExecutionPending stays true, so new calls still queue behind it.
            if (continuationActionSequence != null)
            {
                InvokeActionSequence(continuationActionSequence);
            }
            else if (this._waitingActionSequences.Count == 0)
            {
                // This is the only place the flag is cleared. After this, the next
                // ExecuteActionSequence starts its sequence immediately.
                this._actionExecutionPending = false;
            }
            else
            {
                ActionExecutionInfo nextAction = this._waitingActionSequences.Dequeue();
                InvokeActionSequence(nextAction);
            }
        }

        /// <summary>
        /// Create the <see cref="PendingAction"/> window (not to show) with
        /// the <see cref="IDeviceWindowFactory.BeginCreatePendingActionDialog"/> and, if completed
        /// successfully, execute the currently referenced action child of
        /// <see cref="_currentActionSequence"/> via <see cref="IEditContext.InvokeAction"/> unless
        /// the action type of <see cref="_currentActionSequence"/> is <see cref="ActionType.Method"/>
        /// in which case this method calls the <see cref="PendingAction.ShowPendingActionWindow"/>
        /// to show the pending action window.
        /// </summary>
        private void CreatePendingActionWindowAndInvokeCurrentAction()
        {
            // A new control and a new pending action window are created for every action, not once
            // per sequence.
            IDeviceWindowFactory windowFactory = this._rendererState.DeviceInstanceUiManager.WindowFactory;
            PendingAction.PendingActionControl pendingActionControl = new PendingAction.PendingActionControl();

            try
            {
                windowFactory.BeginCreatePendingActionDialog(
                    pendingActionControl,
                    this._editContext,
                    this._rendererState.LayoutSettings,
                    asyncResult =>
                {
                    // This callback may come on a host thread, and OnPendingActionWindowCreation
                    // posts back to the dispatcher.
                    this.OnPendingActionWindowCreation(asyncResult, windowFactory, pendingActionControl);
                },
                    null);
            }
            catch (Exception e)
            {
                TraceError("Failed to create pending action dialog for action " + this._currentActionSequence.Title + ". Exception = " + e.Message);
                this.ReportCompletionAndContinueWithNextActionSequence(false);
            }
        }

        /// <summary>
        /// Invokes the current action by calling <see cref="InvokeCurrentAction"/> with the result of a successful
        /// call to <see cref="IDeviceWindowFactory.EndCreatePendingActionDialog"/>.
        /// </summary>
        /// <param name="asyncResult">Info.</param>
        /// <param name="windowFactory">Info.</param>
        /// <param name="pendingActionControl">Info.</param>
        /// <exception cref="System.Exception">Host failed to create pending action window.</exception>
        private void OnPendingActionWindowCreation(IAsyncResult asyncResult, IDeviceWindowFactory windowFactory, PendingAction.PendingActionControl pendingActionControl)
        {
            this._dispatcher.BeginInvoke(new Action(() =>
                {
                    IPendingActionDialog pendingActionDialog;
                    try
                    {
                        pendingActionDialog = windowFactory.EndCreatePendingActionDialog(asyncResult);

                        // Should be a valid action dialog.
                        if (pendingActionDialog == null)
                        {
                            // A null dialog is turned into an exception so it takes the same
                            // failure path as a thrown error.
                            throw new Exception("Host failed to create pending action window");
                        }
                    }
                    catch (Exception e)
                    {
                        TraceError("Failed to create pending action dialog for action" + this._currentActionSequence.Title + ". Exception = " + e.Message);
                        this.ReportCompletionAndContinueWithNextActionSequence(false);
                        return;
                    }

                    this.InvokeCurrentAction(
                        pendingActionDialog,
                        pendingActionControl);
                }));
        }

        /// <summary>
        /// Executes the currently specified action.
        /// </summary>
        /// <param name="pendingActionDialog">The pending action dialog.</param>
        /// <param name="pendingActionControl">The pending action instance.</param>
        private void InvokeCurrentAction(IPendingActionDialog pendingActionDialog, PendingAction.PendingActionControl pendingActionControl)
        {
            // OnActionCompletion is the only thing that moves the sequence forward, so it must be
            // handed to the pending action.
            PendingAction pendingAction = new PendingAction(this._rendererState, pendingActionDialog, this._currentActionSequence.Title, this._currentActionSequence.Help, this.OnActionCompletion);
            // PendingActionControl takes its dispatcher from the pending action, so it must be
            // linked before the action is invoked and the control is closed through.
            pendingActionControl.SetPendingAction(pendingAction);
            ActionT currentAction = this._currentActionEnumerator.Current;

            try
            {
                // The node's online flag is taken from the renderer context, the same way as for
                // the device node.
                this._editContext.InvokeAction(new NodeSpecifier(currentAction.Name, this._rendererState.Context == Context.Online), pendingAction);
            }
            catch (Exception e)
            {
                TraceError("Failed to execute action " + this._currentActionSequence.Title + ". Exception = " + e.Message);
                this.ReportCompletionAndContinueWithNextActionSequence(false);
                return;
            }

            // Only Method-type sequences show the window up front. For other types, the window is
            // shown when the first action request or error arrives.
            if (this._currentActionSequence.ActionType == ActionType.Method)
            {
                pendingAction.ShowPendingActionWindow();
            }
        }

        /// <summary>
        /// Called as a callback at the completion of an action. This method returns immediately
        /// by scheduling the processing on the UI thread.
        /// </summary>
        /// <param name="invocationSucceeded">Whether invocation succeeded.</param>
        private void OnActionCompletion(bool invocationSucceeded)
        {
            this._dispatcher.BeginInvoke(new Action(() =>
                {
                    if (invocationSucceeded)
                    {
                        // On success, the same enumerator is advanced and each further action gets
                        // a new window and a new PendingAction. Any failed action ends the whole
                        // sequence, and the remaining actions are skipped.
                        if (this._currentActionEnumerator.MoveNext())
                        {
                            this.CreatePendingActionWindowAndInvokeCurrentAction();
                            return;
                        }

                        this.ReportCompletionAndContinueWithNextActionSequence(true);
                    }
                    else
                    {
                        this.ReportCompletionAndContinueWithNextActionSequence(false);
                    }
                }));
        }

        /// <summary>
        /// Reports the completion of the current action sequence, begins the exit lock operation
        /// for <see cref="_deviceNodeSpecifier"/> if the device is locked and continues with
        /// the next action sequence.
        /// </summary>
        /// <param name="invocationSucceeded">True if the last action invocation succeeded.</param>
        private void ReportCompletionAndContinueWithNextActionSequence(bool invocationSucceeded)
        {
            // An exception from the callback is only traced and counts as "no continuation", so
            // the queue still advances and the lock is still released.
            ActionExecutionInfo continuationActionSequence = null;
            try
            {
                continuationActionSequence = this._currentActionSequence.CompletionCallback.Invoke(invocationSucceeded);
            }
            catch (Exception e)
            {
                this.TraceError(e.Message);
            }

            // These fields are cleared before moving on because InvokeNextWaitingActionSequence
            // may synchronously make another sequence current.
            this._currentActionSequence = null;
            this._currentActionEnumerator = null;

            if (this._deviceLocked)
            {
                // The flag is cleared before unlocking, so the exit lock is begun at most once for
                // each lock acquired. The unlock is only begun, not awaited, so the next sequence
                // may request its init lock before the exit lock has completed.
                this._deviceLocked = false;
                this.UnlockDevice();
            }

            this.InvokeNextWaitingActionSequence(continuationActionSequence);
        }

        /// <summary>
        /// Begins the exit lock operation for <see cref="_deviceNodeSpecifier"/>.
        /// </summary>
        private void UnlockDevice()
        {
            try
            {
                this._editContext.AccessControl.BeginExitLock(
                    this._deviceNodeSpecifier,
                    asyncResult =>
                    {
                        this._dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    this._editContext.AccessControl.EndExitLock(asyncResult);
                                }
                                catch (Exception e)
                                {
                                    // The sequence has already been reported by the time the exit
                                    // lock ends, so failures here can only be raised as
                                    // unhandled-exception events.
                                    this.RaiseUnhandledExceptionEvent(e);
                                }
                            }));
                    },
                    null);
            }
            catch (Exception e)
            {
                this.RaiseUnhandledExceptionEvent(e);
            }
        }

        private void TraceError(string message)
        {
            // Trace is optional; when it is null, messages are silently dropped.
            if (this._rendererState.Trace != null)
            {
                this._rendererState.Trace.TraceEvent(TraceEventTypes.Error, string.Empty, message);
            }
        }

        /// <summary>
        /// Raises the unhandled exception event of the renderer state.
        /// </summary>
        /// <param name="innerException">The exception to report.</param>
        private void RaiseUnhandledExceptionEvent(Exception innerException)
        {
            try
            {
                // The event is raised as non-terminating. Handler exceptions are swallowed into
                // the trace so reporting never throws back into a lock callback.
                this._rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(innerException, false));
            }
            catch (Exception e)
            {
                this.TraceError("Exception occured in UnhandledExceptionEvent event handler: " + e.Message);
            }
        }
    }
}
