/*
 * Shows and edits a byte-array parameter as formatted text. Server values are stored as bytes and
 * rendered with a format chosen by focus and read-only state, falling back to a default format
 * from the renderer settings. User text is parsed back with the same format choice: an empty
 * value, a parse failure or a length over the template SIZE gives BadTypeMismatch, and a valid
 * edit gives GoodEdited. The template SIZE must be specified and non-zero; a constructor call
 * without it calls SetDoomed, and an update without it is dropped.
 */
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    internal class OctetParameterViewModel : ParameterViewModelBase, IOctetParameterViewModel
    {
        private string _displayValue;
        private byte[] _currentValue;
        private readonly IUidRendererState _rendererState;
        private readonly string _defaultFormatSpecifier;

        public OctetParameterViewModel(ParameterT uidParameter, DeviceContext deviceContext, Layout.LayoutViewModelBase parentLayoutViewModel, IUidRendererState rendererState,
            bool isParameterInputRequest)
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
            _rendererState = rendererState;
            // Read once here, so the default format stays as it was at construction.
            _defaultFormatSpecifier = _rendererState.UidSettings.LayoutSettings.DefaultOctetFormatString;

            if (!uidParameter.UITemplate.UiTemplateSizeSpecified || uidParameter.UITemplate.UiTemplateSize == 0)
            {
                Trace(TraceEventTypes.Error, $"The layout information, for OCTET parameter '{uidParameter.NodePath}', is received with invalid value for SIZE attribute(either not specified or value is 0)");
                SetDoomed();
            }
        }

        public string DisplayFormat => UidParameter.DisplayFormat ?? string.Empty;

        public string EditFormat => UidParameter.EditFormat ?? string.Empty;

        public string DisplayValue
        {
            get
            {
                return DisplayOptions.HasFlag(DisplayOptions.HideValue) ? string.Empty : _displayValue;
            }
            set
            {
                _displayValue = value;
                OnPropertyChanged(nameof(DisplayValue));
            }
        }

        internal override void Update(object updatedLayout)
        {
            ParameterT parameter;
            if (!ValidateLayoutUpdate(updatedLayout, out parameter))
            {
                return;
            }
            
            // Returns before base.Update and the re-render run, so nothing from this update is
            // applied.
            if (!parameter.UITemplate.UiTemplateSizeSpecified || parameter.UITemplate.UiTemplateSize == 0)
            {
                Trace(TraceEventTypes.Error, $"The layout update, for OCTET parameter '{parameter.NodePath}', is received with invalid value for SIZE attribute(either not specified or value is 0)");
                return;
            }

            base.Update(updatedLayout);
            Update();
        }

        private void Update()
        {
            // The format notifications are raised even when there is no data item yet.
            OnPropertyChanged(nameof(DisplayFormat));
            OnPropertyChanged(nameof(EditFormat));
            
            if (DataItem == null)
            {
                return;
            }

            IsUpdatingServerValue = true;
            // Re-renders the stored bytes, because the new layout may carry different display or
            // edit formats.
            ValueUpdatedByServer(_currentValue);
            IsUpdatingServerValue = false;

            // Only states other than None, ModificationFailed and CompletingModification count as
            // a user edit, and only then is StatusCode overwritten.
            var isUserModification = ModificationState != ModificationState.None
                                  && ModificationState != ModificationState.ModificationFailed
                                  && ModificationState != ModificationState.CompletingModification;
            UpdateChangeStateAndStatusInfo(_displayValue, isUserModification);
        }

        public void UpdateChangeStateAndStatusInfoAfterModification(string text)
        {
            UpdateChangeStateAndStatusInfo(text, true);
        }
        
        private void UpdateChangeStateAndStatusInfo(string text, bool isUserModification)
        {
            bool typeMismatch;
            // Besides reporting the mismatch, a successful parse also replaces _currentValue with
            // the parsed bytes.
            ParseValue(text, out typeMismatch);
            
            if (isUserModification)
            {
                StatusCode = typeMismatch ? StatusCode.BadTypeMismatch : StatusCode.GoodEdited;
            }
        }

        public byte[] ParseValue(string text, out bool typeMismatch)
        {
            typeMismatch = false;
            // Empty or null text counts as a mismatch, not as an empty byte array.
            if (string.IsNullOrEmpty(text))
            {
                typeMismatch = true;
                return null;
            }

            var octetFormat = GetFormatSpecifier();
            var typedValue = Formatter.ParseOctetString(text, octetFormat, _defaultFormatSpecifier);
            if (typedValue == null)
            {
                typeMismatch = true;
                return null;
            }
            // The length check applies only when SIZE is specified; with SIZE 4, five parsed bytes
            // give a mismatch and leave _currentValue unchanged.
            if (UidParameter.UITemplate.UiTemplateSizeSpecified && typedValue.Length > UidParameter.UITemplate.UiTemplateSize)
            {
                typeMismatch = true;
                return null;
            }

            _currentValue = typedValue;
            return typedValue;
        }

        protected override void ValueUpdatedByServer(object serverValue)
        {
            var updatedValue = serverValue as byte[];
            if (updatedValue == null)
            {
                // The display is cleared unless a user edit is still awaiting acknowledgement.
                _currentValue = null;
                // If we are waiting for the server to acknowledge the user update we keep the user provided value in 
                // the display to make it appear as if the user provided value was accepted.
                if (ModificationState != ModificationState.ModificationPending)
                {
                    DisplayValue = string.Empty;
                }
                return;
            }

            _currentValue = updatedValue;
            FormatValueAndUpdateDisplay();
        }
        
        protected override void OnFocusChanged()
        {
            // Without stored bytes there is nothing to re-format when focus changes.
            if (_currentValue == null)
            {
                return;
            }
            if (DataItem != null && !(DataItem.StatusCode == StatusCode.UncertainInitialValue && _currentValue == null))
            {
                IsUpdatingServerValue = true;
                // Re-formatting on focus change swaps between edit and display formats, since
                // GetFormatSpecifier depends on IsFocused.
                FormatValueAndUpdateDisplay();
                IsUpdatingServerValue = false;
            }
        }

        private void FormatValueAndUpdateDisplay()
        {
            var formatSpecifier = GetFormatSpecifier();
            DisplayValue = Formatter.FormatOctet(_currentValue, formatSpecifier, _defaultFormatSpecifier);
        }
        
        private string GetFormatSpecifier()
        {
            // Focused and editable uses EditFormat, then DisplayFormat, then the default; any
            // other case uses DisplayFormat, then the default. A focused read-only field therefore
            // shows DisplayFormat.
            return (IsFocused && !IsReadOnly)
                ? string.IsNullOrEmpty(EditFormat)
                    ? string.IsNullOrEmpty(DisplayFormat)
                        ? _defaultFormatSpecifier
                        : DisplayFormat
                    : EditFormat
                : string.IsNullOrEmpty(DisplayFormat)
                    ? _defaultFormatSpecifier
                    : DisplayFormat;
        }
    }
}
