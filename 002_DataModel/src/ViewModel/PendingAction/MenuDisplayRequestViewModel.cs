/*
 * Displays a UID menu requested by a pending action in an embedded renderer, with an abort button
 * plus either Next or one button per label in the request. Initialize builds a UidRenderer from
 * the request's UID reference and the renderer state's services. It reports failure at once if
 * construction throws, and otherwise waits for the renderer's initialization-completed event
 * before exposing MenuView and reporting the outcome. A labelled button records its index and then
 * runs the Next command, and the response carries that index. Dispose closes the renderer
 * asynchronously and only traces close failures.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;

using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.PendingAction
{
    public class MenuDisplayRequestViewModel : ActionRequestViewModel
    {
        private readonly PendingActionViewModel _pendingActionViewModel;
        private readonly UidRequestT _uidRequest;
        private readonly IEditContext _editContext;
        private readonly TraceEventTypes _traceLevel;
        private readonly Context _context;
        private readonly ViewsFactory _customViewFactory;

        private UidRenderer _uidRenderer;
        private ulong _selectedButton;
        private bool _isDisposed;

        internal MenuDisplayRequestViewModel(PendingActionViewModel pendingActionViewModel, UidRequestT uidRequest,
            IEditContext editContext, TraceEventTypes traceLevel, Context context, ViewsFactory customViewFactory)
            : base(pendingActionViewModel.RendererState)
        {
            // An empty reference is rejected before any state is stored.
            if (string.IsNullOrEmpty(uidRequest.UidRef))
            {
                throw new InvalidOperationException("UID request without UID reference received.");
            }

            _pendingActionViewModel = pendingActionViewModel;
            _uidRequest = uidRequest;
            _editContext = editContext;
            _traceLevel = traceLevel;
            _context = context;
            _customViewFactory = customViewFactory;
            // Zero is also what the response carries when only the Next button is offered.
            _selectedButton = 0;

            Buttons = CreateButtons();
        }

        public ulong SelectedButton => _selectedButton;

        /// <summary>
        /// The field is set before initialization completes, but a change is announced only on
        /// success, and it is cleared again when initialization fails.
        /// </summary>
        public FrameworkElement MenuView => _uidRenderer;

        internal override void Initialize(Action<bool> continuation)
        {
            var rendererState = _pendingActionViewModel.RendererState;
            UidRenderer uidRenderer;
            try
            {
                uidRenderer = new UidRenderer(_uidRequest.UidRef, _editContext, rendererState.DeviceInstanceUiManager,
                    rendererState.Trace, true, _traceLevel, _context, rendererState.CurrentCountry,
                    rendererState.CurrentCulture, _customViewFactory, rendererState.UidSettings);
            }
            catch (Exception exception)
            {
                Trace(TraceEventTypes.Error, "Failed to create UID renderer for menu {0}. Exception: {1}",
                    _uidRequest.UidRef, exception.Message);
                continuation(false);
                return;
            }

            _uidRenderer = uidRenderer;
            // Completion arriving after Dispose is ignored, so the continuation is never called
            // for a disposed request.
            uidRenderer.InitializationCompletedEvent += (sender, eventArgs) =>
            {
                if (_isDisposed)
                {
                    return;
                }

                if (eventArgs.Exception != null)
                {
                    Trace(TraceEventTypes.Error, "Failed to display menu {0}. Exception: {1}", _uidRequest.UidRef,
                        eventArgs.Exception.Message);
                    _uidRenderer = null;
                    continuation(false);
                    return;
                }

                OnPropertyChanged(nameof(MenuView));
                continuation(true);
            };
        }

        private IEnumerable<ButtonViewModel> CreateButtons()
        {
            var buttons = new List<ButtonViewModel>
            {
                new ButtonViewModel(_pendingActionViewModel.AbortText, _pendingActionViewModel.AbortCommand)
            };

            var buttonLabels = _uidRequest.ButtonList?.Button;
            if (buttonLabels == null || buttonLabels.Length == 0)
            {
                buttons.Add(new ButtonViewModel(_pendingActionViewModel.NextText, _pendingActionViewModel.NextCommand));
                return buttons;
            }

            // Labelled buttons share Next's CanExecute, so they are enabled exactly when Next is.
            var selectButtonCommand = new DelegateCommand(SelectButton, _pendingActionViewModel.NextCommand.CanExecute);
            for (var index = 0; index < buttonLabels.Length; index++)
            {
                // Each button gets its index as argument; labels "Yes" and "No" get 0 and 1, so
                // pressing "No" records 1 before Next runs.
                buttons.Add(new ButtonViewModel(buttonLabels[index].Label, selectButtonCommand, (ulong)index));
            }

            return buttons;
        }

        private void SelectButton(object argument)
        {
            // The argument must be a boxed ulong, as given to the labelled buttons, or the
            // unboxing cast throws.
            _selectedButton = (ulong)argument;
            _pendingActionViewModel.NextCommand.Execute(argument);
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated calls return early, so the renderer is closed at most once.
            if (_isDisposed) return;

            _isDisposed = true;
            if (_uidRenderer != null)
            {
                // The field is cleared before closing so MenuView stops returning the renderer,
                // and the close callback uses the captured instance.
                var uidRenderer = _uidRenderer;
                _uidRenderer = null;
                try
                {
                    // Failures thrown by BeginClose or reported through EndClose in the callback
                    // are only traced, so disposal always continues to the base class.
                    uidRenderer.BeginClose(false, asyncResult =>
                    {
                        try
                        {
                            uidRenderer.EndClose(asyncResult);
                        }
                        catch (Exception exception)
                        {
                            Trace(TraceEventTypes.Error, "Failed to close menu {0}. Exception: {1}",
                                _uidRequest.UidRef, exception.Message);
                        }
                    }, null);
                }
                catch (Exception exception)
                {
                    Trace(TraceEventTypes.Error, "Failed to close menu {0}. Exception: {1}", _uidRequest.UidRef,
                        exception.Message);
                }
            }

            base.Dispose(disposing);
        }

        internal override string CreateResponseUidXml()
        {
            // Only the selected button index is sent back; the menu's own edits are not part of
            // this response.
            var response = new UidResponseT { SelectedButton = _selectedButton };
            return CreateResponseUidXmlHelper(ActionResponseType.UidResponse, response);
        }
    }
}
