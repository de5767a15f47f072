/*
 * Shows a device parameter for editing inside a pending action. Initialize opens a DeviceContext
 * over the edit context and runs any pre-edit actions. It then creates the parameter view model
 * and view on the renderer dispatcher, and reports the outcome through the continuation. Abort and
 * Next are wrapped: while the parameter is mid-modification, the request is remembered and
 * replayed once ModificationState returns to None or ModificationFailed. Each asynchronous step
 * checks _isDisposed, so callbacks that arrive after Dispose do nothing or just release the
 * context.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Content;

using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.PendingAction
{
    public class ParameterInputRequestViewModel : ActionRequestViewModel
    {
        private readonly IEditContext _editContext;
        private readonly PendingActionViewModel _pendingActionViewModel;
        private readonly ParameterT _parameter;

        private readonly DelegateCommand _nextCommand;
        /// <summary>
        /// Next's enabled state captured when ChangeState turned to Error, used to decide whether
        /// to re-enable it afterwards.
        /// </summary>
        private bool _wasNextCommandEnabled;

        private bool _isDisposed;
        private DeviceContext _deviceContext;

        private FrameworkElement _parameterView;
        private IParameterViewModelBase _parameterViewModel;
        private ModificationState _parameterModificationState;

        /// <summary>
        /// Set when Abort or Next is pressed during a modification; OnModificationStateChanged
        /// replays the command.
        /// </summary>
        private bool _actionCancelRequested;
        private bool _actionFinishRequested;

        /// <summary>
        /// Null unless the view was disabled for CompletingModification; then holds the enabled
        /// state to restore.
        /// </summary>
        private bool? _wasParameterViewEnabled;

        internal ParameterInputRequestViewModel(PendingActionViewModel pendingActionViewModel,
            ParameterInputRequestT parameterInputRequest, IEditContext editContext)
            : base(pendingActionViewModel.RendererState)
        {
            _editContext = editContext;
            _pendingActionViewModel = pendingActionViewModel;
            if (parameterInputRequest.Parameter == null)
            {
                throw new InvalidOperationException("Parameter input request without parameter received.");
            }

            _parameter = parameterInputRequest.Parameter;
            Prompt = parameterInputRequest.Prompt;

            _isDisposed = false;
            _deviceContext = null;

            // The wrappers reuse the parent's CanExecute, so the buttons enable and disable
            // exactly like the parent's commands.
            var abortCommand = new DelegateCommand(TryCancelAction,
                _pendingActionViewModel.AbortCommand.CanExecute);
            _nextCommand = new DelegateCommand(FinishCurrentAction, _pendingActionViewModel.NextCommand.CanExecute);

            Buttons = new[]
            {
                new ButtonViewModel(_pendingActionViewModel.AbortText, abortCommand),
                new ButtonViewModel(_pendingActionViewModel.NextText, _nextCommand),
            };
        }

        internal override void Initialize(Action<bool> continuation)
        {
            // The context reports readiness asynchronously through the callback, which also
            // carries the continuation.
            var deviceContext = new DeviceContext(_pendingActionViewModel.RendererState, _editContext,
                (deviceContext2, exception) => DeviceContextInitialized(deviceContext2, exception, continuation));

            deviceContext.AddReference();
        }

        private void DeviceContextInitialized(DeviceContext deviceContext, Exception exception,
            Action<bool> continuation)
        {
            // On failure the continuation is not invoked; instead the parent fails the request,
            // unless this instance has already been disposed.
            if (exception != null)
            {
                if (!_isDisposed)
                {
                    _pendingActionViewModel.FailCurrentActionRequest(new Exception(
                        "Parameter input request failed to access provided edit context.", exception));
                }

                return;
            }

            // This reference is owned by this instance and released in Dispose, or released right
            // away if disposal already happened.
            deviceContext.AddReference();
            if (_isDisposed)
            {
                deviceContext.ReleaseReference();
                return;
            }

            _deviceContext = deviceContext;
            ExecutePreEditActions(_parameter, continuation);
        }

        private void ExecutePreEditActions(ParameterT parameter, Action<bool> continuation)
        {
            // A missing action list is treated the same as an empty one.
            var actions = parameter.PreEditActionList?.Action;
            if (actions == null || actions.Length == 0)
            {
                OnPreEditActionCompletion(true, continuation);
                return;
            }

            // All pre-edit actions run as one implicit action, labelled with the first action's
            // label and help.
            _deviceContext.ExecuteAction(actions[0].Label, actions[0].Help, actions, ActionType.ImplicitAction,
                succeeded => OnPreEditActionCompletion(succeeded, continuation));
        }

        private ActionExecutionInfo OnPreEditActionCompletion(bool succeeded, Action<bool> continuation)
        {
            // View creation is queued on the renderer dispatcher; the method itself returns null
            // at once.
            _pendingActionViewModel.RendererState.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_isDisposed)
                {
                    return;
                }

                if (!succeeded)
                {
                    continuation(false);
                    return;
                }

                _parameterViewModel = ParameterViewModelBase.CreateParameterViewModel(_pendingActionViewModel.RendererState,
                    _deviceContext, _parameter, null, true);

                ParameterView = _pendingActionViewModel.RendererState.ViewFactory.CreateUidParameterView(_parameterViewModel);
                // A failed view creation ends initialization with false, and the parent then fails
                // the request.
                if (ParameterView == null)
                {
                    Trace(TraceEventTypes.Error, $"Failed to create view for parameter {_parameter.NodePath}");
                    continuation(false);
                    return;
                }

                // Subscribes only once a view exists; Dispose unsubscribes under the same
                // condition.
                _parameterViewModel.PropertyChanged += ParameterViewModelOnPropertyChanged;
                continuation(true);
            }));

            return null;
        }

        public FrameworkElement ParameterView
        {
            get { return _parameterView; }
            private set
            {
                if (_parameterView == value) return;
                _parameterView = value;
                OnPropertyChanged(nameof(ParameterView));
            }
        }

        /// <summary>
        /// Idempotent. It detaches from and disposes the parameter view model and releases the
        /// device context reference. Setting _isDisposed first makes pending dispatcher callbacks
        /// return early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_isDisposed) return;

            _isDisposed = true;
            if (_parameterViewModel != null)
            {
                if (ParameterView != null)
                {
                    _parameterViewModel.PropertyChanged -= ParameterViewModelOnPropertyChanged;
                }

                _parameterViewModel.Dispose();
                _parameterViewModel = null;
            }

            if (_deviceContext != null)
            {
                _deviceContext.ReleaseReference();
                _deviceContext = null;
            }

            base.Dispose(disposing);
        }

        private void TryCancelAction(object argument)
        {
            // When the parameter is idle (None or ModificationFailed) and the parent allows it,
            // abort runs now. Otherwise the view is locked via IsExecutingNestedAction and the
            // abort is retried when the modification settles.
            if ((_parameterModificationState == ModificationState.None ||
                 _parameterModificationState == ModificationState.ModificationFailed) &
                _pendingActionViewModel.AbortCommand.CanExecute(argument))
            {
                _pendingActionViewModel.AbortCommand.Execute(argument);
            }
            else
            {
                _pendingActionViewModel.IsExecutingNestedAction = true;
                _actionCancelRequested = true;
            }
        }

        private void FinishCurrentAction(object argument)
        {
            // Same deferral as TryCancelAction, but for Next: an edit still being written is not
            // cut off by finishing the request.
            if ((_parameterModificationState == ModificationState.None ||
                 _parameterModificationState == ModificationState.ModificationFailed) &&
                _pendingActionViewModel.NextCommand.CanExecute(argument))
            {
                _pendingActionViewModel.NextCommand.Execute(argument);
            }
            else
            {
                _pendingActionViewModel.IsExecutingNestedAction = true;
                _actionFinishRequested = true;
            }
        }

        private void ParameterViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IParameterViewModelBase.ModificationState))
            {
                OnModificationStateChanged();
            }
            else if (e.PropertyName == nameof(IParameterViewModelBase.ChangeState))
            {
                OnChangeStateChanged();
            }
        }

        private void OnModificationStateChanged()
        {
            // Cached so that TryCancelAction and FinishCurrentAction can decide without asking the
            // view model.
            _parameterModificationState = _parameterViewModel.ModificationState;

            UpdateViewEnableState();

            // A failure caused by anything other than invalid user input ends the whole request.
            // Invalid input leaves it open for correction.
            if (_parameterModificationState == ModificationState.ModificationFailed &&
                _parameterViewModel.ModificationFailure != ModificationFailure.InvalidUserInput)
            {
                _pendingActionViewModel.FailCurrentActionRequest(
                    new UiEngineException(UiEngineErrorCode.ActionCompletedPrematurely));
            }
            else
            {
                // A deferred abort is replayed before a deferred finish. The replayed call defers
                // again if the state is still not idle.
                if (_actionCancelRequested)
                {
                    TryCancelAction(null);
                }
                else if (_actionFinishRequested)
                {
                    FinishCurrentAction(null);
                }
            }
        }

        private void UpdateViewEnableState()
        {
            // Leaving the busy states unlocks the pending action view.
            if (_parameterModificationState == ModificationState.None ||
                _parameterModificationState == ModificationState.ModificationFailed)
            {
                _pendingActionViewModel.IsExecutingNestedAction = false;
            }

            // For example, an enabled view entering CompletingModification saves true and is
            // disabled; the next state change restores true and clears the saved value.
            if (_parameterModificationState == ModificationState.CompletingModification)
            {
                _wasParameterViewEnabled = ParameterView.IsEnabled;
                ParameterView.IsEnabled = false;
            }
            else
            {
                if (_wasParameterViewEnabled.HasValue)
                {
                    ParameterView.IsEnabled = _wasParameterViewEnabled.Value;
                    _wasParameterViewEnabled = null;
                }
            }
        }

        private void OnChangeStateChanged()
        {
            switch (_parameterViewModel.ChangeState)
            {
                // An error shown while not pushing to the server disables Next and remembers
                // whether it was enabled before.
                case ChangeState.Error when _parameterViewModel.IsUpdatingServerValue == false:
                    _wasNextCommandEnabled = _pendingActionViewModel.NextCommandEnabled;
                    _pendingActionViewModel.NextCommandEnabled = false;
                    _nextCommand.FireCanExecuteChanged();
                    break;
                default:
                    // Next is re-enabled only if it is off now and was on before the error, so a
                    // disable made elsewhere is kept.
                    if (!_pendingActionViewModel.NextCommandEnabled && _wasNextCommandEnabled)
                    {
                        _pendingActionViewModel.NextCommandEnabled = true;
                        _nextCommand.FireCanExecuteChanged();
                    }
                    break;
            }
        }

        /// <summary>
        /// The response is an empty ResponseT; the edited value itself is not part of it.
        /// </summary>
        internal override string CreateResponseUidXml()
        {
            var response = new ResponseT();
            return CreateResponseUidXmlHelper(ActionResponseType.ParameterInputResponse, response);
        }
    }
}
