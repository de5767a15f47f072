/*
 * Hosts one action request at a time for a pending action. HandleActionRequest picks a request
 * view model by the request item's type, stores the caller's async result and starts
 * initialization. The request then ends in one of two ways: Next calls FinishCurrentActionRquest,
 * which reports the response XML, or a failure is reported on the dispatcher. CurrentActionRequest
 * and Buttons are always swapped together; with no request, only an Abort button is shown.
 * IsExecutingNestedAction drives IsEnabled, which locks the view while a request initializes or an
 * edit completes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using Fdi.Ui.Common;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;

using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.PendingAction
{
    public class PendingActionViewModel : ViewModelBase, IPendingActionViewModel
    {
        private readonly string _okText;
        private readonly string _abortText;
        private readonly string _nextText;
        private readonly object _pendingActionHelpIcon;

        private readonly ICommand _abortCommand;
        private readonly DelegateCommand _nextCommand;

        private readonly IUidRendererState _rendererState;

        /// <summary>
        /// Abort-only button set shown whenever no request is current.
        /// </summary>
        private readonly IEnumerable<ButtonViewModel> _defaultButtons;
        private IEnumerable<ButtonViewModel> _buttons;
        private ActionRequestViewModel _currentActionRequest;

        /// <summary>
        /// Completion handle of the active request; it is cleared before completion or failure is
        /// reported.
        /// </summary>
        private ManualAsyncResult<string> _currentAsyncResult;
        private string _prompt;
        private bool _nextCommandEnabled;
        private bool _isExecutingNestedAction;

        internal PendingActionViewModel(IUidRendererState rendererState, ICommand abortCommand, string label,
            string help)
            : base(rendererState)
        {
            _rendererState = rendererState;

            _abortCommand = abortCommand;
            // CanExecute reads _nextCommandEnabled, so changes must go through NextCommandEnabled
            // to raise CanExecuteChanged.
            _nextCommand = new DelegateCommand(arguments => FinishCurrentActionRquest(),
                arguments => _nextCommandEnabled);
            _nextCommandEnabled = true;

            Label = label;
            Help = help;

            _okText = GetLocalizedString(ResourceKey.OkTextKey);
            _abortText = GetLocalizedString(ResourceKey.AbortTextKey);
            _nextText = GetLocalizedString(ResourceKey.NextTextKey);
            _pendingActionHelpIcon = LocalizedResources[ResourceKey.PendingActionHelpIconKey];
            // Must come after _abortText is assigned, because the button reads AbortText.
            _buttons = _defaultButtons = new[] { new ButtonViewModel(AbortText, AbortCommand) };

            _currentAsyncResult = null;
            _currentActionRequest = null;
        }

        public string Prompt
        {
            get { return _prompt; }
            set
            {
                if (_prompt == value) return;
                _prompt = value;
                OnPropertyChanged(nameof(Prompt));
            }
        }

        public ICommand AbortCommand => _abortCommand;
        public ICommand NextCommand => _nextCommand;

        public bool IsExecutingNestedAction
        {
            get { return _isExecutingNestedAction; }
            internal set
            {
                // Both notifications are raised because IsEnabled is derived from this flag.
                _isExecutingNestedAction = value;
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(IsExecutingNestedAction));
            }
        }

        public bool IsEnabled => !_isExecutingNestedAction;

        public IEnumerable<ButtonViewModel> Buttons => _buttons;

        public ActionRequestViewModel CurrentActionRequest => _currentActionRequest;

        public object PendingActionHelpIcon => _pendingActionHelpIcon;

        public string OkText => _okText;
        public string AbortText => _abortText;
        public string NextText => _nextText;

        public void FinishCurrentActionRquest()
        {
            // The response is built before SetCurrentActionRequestViewModelAndUpdateButtons
            // disposes the request, then the handle is cleared and completed.
            string responseUidXml = _currentActionRequest.CreateResponseUidXml();
            ManualAsyncResult<string> asyncResult = _currentAsyncResult;

            _currentAsyncResult = null;
            SetCurrentActionRequestViewModelAndUpdateButtons(null);
            asyncResult.ReportCompletion(responseUidXml);

            NextCommandEnabled = true;
        }

        public void FailCurrentActionRequest(Exception exception)
        {
            // Runs on the dispatcher. It reports only if a handle exists and is not yet completed;
            // Next is re-enabled in every case.
            _rendererState.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (_currentAsyncResult != null && !_currentAsyncResult.IsCompleted)
                {
                    var asyncResult = _currentAsyncResult;
                    _currentAsyncResult = null;

                    SetCurrentActionRequestViewModelAndUpdateButtons(null);
                    asyncResult.ReportFailure(exception);
                }

                NextCommandEnabled = true;
            }));
        }

        public void CancelCurrentActionRequest()
        {
            FailCurrentActionRequest(new OperationCanceledException());
        }

        /// <summary>
        /// Drops the handle without reporting anything to it and disposes the current request.
        /// </summary>
        public void ResetCurrentActionRequestAndButtons()
        {
            _currentAsyncResult = null;
            SetCurrentActionRequestViewModelAndUpdateButtons(null);
        }

        internal void HandleActionRequest(ManualAsyncResult<string> asyncResult, ActionRequestT actionRequest,
            IEditContext editContext, TraceEventTypes traceLevel, Context context, ViewsFactory customViewFactory)
        {
            // Only one request may be active; a second one throws until the first is finished,
            // failed or reset.
            if (_currentActionRequest != null)
            {
                throw new UiEngineException(UiEngineErrorCode.PendingActionAlreadyActive,
                    new Exception("Cannot start action request before previous request is completed."));
            }

            var actionRequestViewModel = CreateActionRequestViewModel(actionRequest.Item, editContext, traceLevel,
                context, customViewFactory);

            // Unsupported request items, such as an input request without an initial value, lead
            // here.
            if (actionRequestViewModel == null)
            {
                throw new UiEngineException(UiEngineErrorCode.PendingActionAlreadyActive,
                    new Exception("Cannot create request view model"));
            }

            _currentAsyncResult = asyncResult;

            SetCurrentActionRequestViewModelAndUpdateButtons(actionRequestViewModel);
            // Set after the swap, because the swap clears the flag; OnInitialization clears it
            // again when initialization ends.
            IsExecutingNestedAction = true;
            actionRequestViewModel.Initialize(OnInitialization);
        }

        private void OnInitialization(bool succeeded)
        {
            IsExecutingNestedAction = false;
            if (succeeded) return;
            // Failure is reported asynchronously through FailCurrentActionRequest, as
            // ActionCompletedPrematurely.
            FailCurrentActionRequest(new UiEngineException(UiEngineErrorCode.ActionCompletedPrematurely));
        }

        private ActionRequestViewModel CreateActionRequestViewModel(object actionRequestItem,
            IEditContext editContext, TraceEventTypes traceLevel, Context context, ViewsFactory customViewFactory)
        {
            // Types are tested in order and the first match wins; ParameterInputRequestT is tested
            // before InputRequestT.
            if (actionRequestItem is UidRequestT request)
            {
                return new MenuDisplayRequestViewModel(this, request, editContext, traceLevel, context,
                    customViewFactory);
            }

            if (actionRequestItem is AbortRequestT abortRequest)
            {
                return new AbortRequestViewModel(this, abortRequest);
            }

            if (actionRequestItem is InfoRequestT infoRequest)
            {
                return new InfoRequestViewModel(this, infoRequest);
            }

            if (actionRequestItem is AcknowledgementRequestT acknowledgementRequest)
            {
                return new AcknowledgeRequestViewModel(this, acknowledgementRequest);
            }

            if (actionRequestItem is DelayMessageRequestT delayMessageRequest)
            {
                return new DelayRequestViewModel(this, delayMessageRequest);
            }

            if (actionRequestItem is SelectionRequestT selectionRequest)
            {
                return new SelectionRequestViewModel(this, selectionRequest);
            }

            if (actionRequestItem is ParameterInputRequestT parameterInputRequest)
            {
                return new ParameterInputRequestViewModel(this, parameterInputRequest, editContext);
            }

            if (actionRequestItem is InputRequestT inputRequest)
            {
                if (inputRequest.InputValue?.InitialValue?.Item != null)
                {
                    return CreateInputRequestViewModel(inputRequest);
                }
            }

            return null;
        }

        private ActionRequestViewModel CreateInputRequestViewModel(InputRequestT inputRequest)
        {
            // An explicit value type takes precedence; the initial value's variant kind decides
            // only when there is no type item.
            if (inputRequest.InputValue.Type?.Item == null)
            {
                return CreateInputRequestViewModelUsingInitialValue(inputRequest);
            }

            if (inputRequest.InputValue.Type.Item is BitEnumerationItemListT)
            {
                return new BitEnumInputRequestViewModel(this, inputRequest);
            }

            if (inputRequest.InputValue.Type.Item is EnumerationItemListT)
            {
                return new EnumInputRequestViewModel(this, inputRequest);
            }

            if (inputRequest.InputValue.Type.Item is DateTimeDataT)
            {
                return new DateTimeInputRequestViewModel(this, inputRequest);
            }

            if (inputRequest.InputValue.Type.Item is NumericDataT)
            {
                return new NumericInputRequestViewModel(this, inputRequest);
            }

            if (inputRequest.InputValue.Type.Item is StringT)
            {
                return new StringInputRequestViewModel(this, inputRequest);
            }

            return null;
        }

        private ActionRequestViewModel CreateInputRequestViewModelUsingInitialValue(InputRequestT inputRequest)
        {
            var initialValueType = inputRequest.InputValue.InitialValue.ItemElementName;
            switch (initialValueType)
            {
                // Boolean values also use the numeric view model.
                case FdiVariantType.Boolean:
                case FdiVariantType.Double:
                case FdiVariantType.Float:
                case FdiVariantType.Integer:
                case FdiVariantType.UnsignedInteger:
                    return new NumericInputRequestViewModel(this, inputRequest);

                case FdiVariantType.String:
                    return new StringInputRequestViewModel(this, inputRequest);

                case FdiVariantType.Date:
                case FdiVariantType.DateTime:
                case FdiVariantType.Duration:
                case FdiVariantType.Time:
                    return new DateTimeInputRequestViewModel(this, inputRequest);

                default:
                    // Returning null makes HandleActionRequest throw.
                    Trace(TraceEventTypes.Error, $"Not supported initial value. Type: {initialValueType.ToString()}");
                    return null;
            }
        }

        internal void ShowError(string errorMessage, Action okPressed)
        {
            // Replaces the current request with an error view but leaves the async result
            // untouched.
            var errorRequestViewModel = new ErrorRequestViewModel(this, errorMessage, okPressed);

            SetCurrentActionRequestViewModelAndUpdateButtons(errorRequestViewModel);
        }

        private void SetCurrentActionRequestViewModelAndUpdateButtons(
            ActionRequestViewModel actionRequestViewModel)
        {
            // Assigning the same instance is a no-op, so it is not disposed by accident.
            if (_currentActionRequest == actionRequestViewModel)
            {
                return;
            }

            // The outgoing request is disposed here, so callers must read anything they need from
            // it first.
            _currentActionRequest?.Dispose();
            _currentActionRequest = actionRequestViewModel;
            OnPropertyChanged(nameof(CurrentActionRequest));

            _buttons = actionRequestViewModel != null
                ? actionRequestViewModel.Buttons
                : _defaultButtons;
            OnPropertyChanged(nameof(Buttons));

            IsExecutingNestedAction = false;
        }

        internal bool NextCommandEnabled
        {
            get { return _nextCommandEnabled; }
            set
            {
                // CanExecuteChanged fires only when the value actually changes.
                if (_nextCommandEnabled == value) return;
                _nextCommandEnabled = value;
                _nextCommand.FireCanExecuteChanged();
            }
        }

        internal ManualAsyncResult<string> CurrentAsyncResult => _currentAsyncResult;
        internal IUidRendererState RendererState => _rendererState;
    }
}
