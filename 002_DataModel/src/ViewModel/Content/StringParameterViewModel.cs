using System;
using System.Collections.Generic;
using System.Linq;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// ViewModel for String Parameters.
    /// Holds the state of String, corresponding to underlying FDI String. (ref: FDI Spec 2.1.1).
    /// </summary>
    internal sealed class StringParameterViewModel : ParameterViewModelBase, IStringParameterViewModel
    {
        #region Private Fields

        private readonly string _maximumLengthText;
        private readonly string _invalidCharacterText;
        private string _currentValue;
        private string _displayValue;
        private IEnumerable<StringOptionT> _options;
        private readonly StringDataT _stringInfo;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="StringParameterViewModel" /> class.
        /// </summary>
        /// <param name="uidParameter">The UI Parameter corresponding to the parameter.</param>
        /// <param name="deviceContext">The DeviceContext object to access the properties and methods of the DD instance.</param>
        /// <param name="parentLayoutViewModel">Parent view model of this layout.</param>
        /// <param name="rendererState">The Ui Renderer State.</param>
        /// <param name="isParameterInputRequest">Indicates if this view model is created for input request from user.</param>
        internal StringParameterViewModel(
            ParameterT uidParameter, 
            DeviceContext deviceContext, 
            LayoutViewModelBase parentLayoutViewModel, 
            Fdi.Ui.Presentation.IUidRendererState rendererState,
            bool isParameterInputRequest) 
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
            // When the base marks this instance as doomed, construction stops here. The resource
            // texts and options stay null and _stringInfo keeps its default value.
            if (IsDoomed)
            {
                return;
            }

            _maximumLengthText = this.GetLocalizedString(ResourceKey.MaximumLengthTextKey);
            _invalidCharacterText = this.GetLocalizedString(ResourceKey.InvalidCharacterTextKey);
            // The string type is fixed once, here. Update rejects any later template whose
            // DataType differs, so the type never changes for the life of this instance.
            _stringInfo = GetStringTypeInfo();
            // StringTypeInfo is raised explicitly because _stringInfo is only assigned after the
            // base constructor has run.
            OnPropertyChanged(nameof(StringTypeInfo));
            // This binds to the private Update(ParameterT) overload, so the constructor skips
            // ValidateLayoutUpdate and base.Update.
            Update(uidParameter);
        }

        /// <summary>
        /// Updates this ViewModel with information from the updated layout.
        /// </summary>
        /// <param name="updatedLayout">The UI Parameter corresponding to the parameter.</param>
        internal override void Update(object updatedLayout)
        {
            ParameterT uidParameter;
			if(!ValidateLayoutUpdate(updatedLayout, out uidParameter))
			{
				return;
			}

            // The base update runs first. The string-specific refresh below then reads
            // ModificationState and UidParameter as the base left them.
            base.Update(updatedLayout);
            Update(uidParameter);
        }

        /// <summary>
        /// Updates this ViewModel with information from the updated layout.
        /// </summary>
        /// <param name="parameter">The UI Parameter instance corresponding to the parameter ViewModel instance.</param>
        private void Update(ParameterT parameter)
        {
            if (parameter.UITemplate == null)
            {
                Trace(TraceEventTypes.Error, "Parameter's UiTemplate type is null, Expected StringTemplate. Nodepath: " + parameter.NodePath);
                return;
            }

            var template = parameter.UITemplate.Item as StringTemplateT;

            if (template == null)
            {
                Trace(TraceEventTypes.Error, "Invalid UiTemplateType <{0}> is received for parameter of type string, " +
                                            "Expected StringTemplate. Nodepath: {1} ", parameter.UITemplate.Item, parameter.NodePath);
                return;
            }

            // A template of a different string type is rejected as a whole. Options and the
            // display value keep their previous state.
            if (_stringInfo != template.DataType)
            {
                Trace(TraceEventTypes.Error, "Invalid String type <{0}> is received for parameter. " +
                                            "Expected <{1}>. Nodepath: {2} ", _stringInfo, template.DataType, parameter.NodePath);
                return;
            }

            // Null options and options without a label are dropped, because labels are the lookup
            // key in ParseValue and UpdateChangeStateAndStatusInfo. The result is an array
            // snapshot, or null when the template has no options.
            _options = template.Options?.Option?.Where(item => item?.Label != null).ToArray();

            // The flag is set only around re-displaying _currentValue. Re-running
            // ValueUpdatedByServer maps the stored value to a label from the new options list.
            IsUpdatingServerValue = true;
            OnPropertyChanged(nameof(Options));
            OnPropertyChanged(nameof(MaxLength));
            ValueUpdatedByServer(_currentValue);
            IsUpdatingServerValue = false;
            // This is true for every state except the three listed. It is passed as
            // isUserModification, so in those states the status becomes GoodEdited.
            var isModified = (ModificationState != ModificationState.NotModified 
                             && ModificationState != ModificationState.ModificationFailed
                             && ModificationState != ModificationState.CompletingModification);
            // _displayValue may hold an option label. UpdateChangeStateAndStatusInfo maps it back
            // to the option value before validating.
            UpdateChangeStateAndStatusInfo(_displayValue, isModified);
        }

        /// <summary>
        /// Gets or sets the value to be displayed in the view. This value is converted 
        /// from the Value field based on display options.
        /// </summary>
        public string DisplayValue
        {
            // HideValue only masks the getter, and _displayValue is kept. Clearing the flag shows
            // the value again, which is why OnDisplayOptionsChanged raises DisplayValue.
            get => DisplayOptions.HasFlag(DisplayOptions.HideValue) ? string.Empty : _displayValue;
            set
            {
                _displayValue = value;
                OnPropertyChanged(nameof(DisplayValue));
            }
        }

        /// <summary>
        /// Gets the maximum length of the string value as given by the UI template,
        /// or <see cref="int.MaxValue"/> if no size is specified.
        /// </summary>
        public int MaxLength
        {
            get
            {
                if (UidParameter.UITemplate != null && UidParameter.UITemplate.UiTemplateSizeSpecified)
                {
                    return UidParameter.UITemplate.UiTemplateSize;
                }

                // int.MaxValue stands for "no limit", matching ParseValue, which checks length
                // only when a size is specified.
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the string data type of the parameter.
        /// </summary>
        public StringDataT StringTypeInfo => _stringInfo;

        /// <summary>
        /// Gets the options for string parameter from FDI DM.
        /// </summary>
        public IEnumerable<StringOptionT> Options => _options;

        /// <summary>
        /// This method can be called after a successful modification to update 
        /// the change state for the modified item. In order to update the state we
        /// must compare the ViewModel's current value with "knowledge"
        /// provided by the caller (e.g. comparing with the value entered by the user during fdi invocation).
        /// </summary>
        /// <param name="text">The text</param>
        public void UpdateChangeStateAndStatusInfoAfterModification(string text)
        {
            // Subsequent value changes are user initiated...
            UpdateChangeStateAndStatusInfo(text, isUserModification: true);
        }

        /// <summary>
        /// Parses the value from given text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="isTypeMismatch">If set to <c>true</c> [is type mismatch].</param>
        /// <returns>System.String.</returns>
        public string ParseValue(string text, out bool isTypeMismatch)
        {
            isTypeMismatch = false;
            // Text equal to an option label is replaced by that option's value before validation.
            // The comparison is ordinal and case-sensitive. For example, label "Auto" with value
            // "A" parses to "A".
            var stringOption = _options?.FirstOrDefault(x => x.Label == text);
            var val = stringOption == null ? text : stringOption.Value;
            var invalidCharacter = ValidateString(val, _stringInfo);

            // On rejection _currentValue is cleared. A later Update then re-displays it as an
            // empty string, because ValueUpdatedByServer turns null into string.Empty.
            if (invalidCharacter != null)
            {
                _currentValue = null;
                isTypeMismatch = true;
                return null;
            }

            if (UidParameter.UITemplate != null && UidParameter.UITemplate.UiTemplateSizeSpecified)
            {
                // The limit applies to the mapped value, not to the label. For example, with size
                // 8, a 9-character value is rejected even if its label is short.
                if (val.Length > UidParameter.UITemplate.UiTemplateSize)
                {
                    _currentValue = null;
                    isTypeMismatch = true;
                    return null;
                }
            }

            _currentValue = val;
            return val;
        }

        /// <summary>
        /// Overrides the <see cref="ParameterViewModelBase.ValueUpdatedByServer" /> method.
        /// Updates the ViewModel with the updated parameter value (read or written to the device via FDI DD invocation).
        /// </summary>
        /// <param name="serverValue">The server value.</param>
        protected override void ValueUpdatedByServer(object serverValue)
        {
            // A null server value is stored and shown as an empty string, never as null.
            string newStringValue = string.Empty;
            if (serverValue != null)
            {
                newStringValue = serverValue.ToString();
            }

            _currentValue = newStringValue;
            StringOptionT item = null;
            // An empty value is never looked up in the options, even if some option has an empty
            // value.
            if (!string.IsNullOrEmpty(newStringValue) && _options != null)
            {
                item = _options.FirstOrDefault(x => x.Value == newStringValue);
            }

            // A server value matching an option value is shown by its label. Any other value is
            // shown as received.
            this.DisplayValue = (item == null) ? _currentValue : item.Label;
        }

        /// <summary>
        /// Called when DisplayOptions property changes.
        /// </summary>
        protected override void OnDisplayOptionsChanged()
        {
            base.OnDisplayOptionsChanged();
            // The DisplayValue getter depends on the HideValue flag, so bindings must re-read it
            // whenever the options change.
            OnPropertyChanged(nameof(DisplayValue));
        }

        /// <summary>
        /// Updates the change state element knowing the existing value of the ViewModel and the known state of the item.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="isUserModification">If true then this is a fresh modification.</param>
        private void UpdateChangeStateAndStatusInfo(string text, bool isUserModification)
        {
            StringOptionT item = null;
            if (_options != null)
            {
                // Only labels are matched here. Raw text that is no option's label is validated as
                // typed.
                item = _options.FirstOrDefault(x => x.Label == text);
            }

            var val = item == null ? text : item.Value;
            var retVal = ValidateString(val, _stringInfo);

            if (retVal != null)
            {
                _currentValue = null;
                StatusCode = StatusCode.BadTypeMismatch;
                // The status text is the generic text for the status code plus the localized
                // message formatted with the offending character.
                StatusInfo = StatusInfoFromStatusCode(StatusCode) + Environment.NewLine +
                             string.Format(_invalidCharacterText, retVal);
                return;
            }

            // Empty text skips the length check. The length measured is that of the mapped value,
            // not of the label.
            if (UidParameter.UITemplate != null &&
                UidParameter.UITemplate.UiTemplateSizeSpecified &&
                (!string.IsNullOrEmpty(text) && val.Length > UidParameter.UITemplate.UiTemplateSize))
            {
                _currentValue = null;
                StatusCode = StatusCode.BadTypeMismatch;
                StatusInfo = StatusInfoFromStatusCode(StatusCode) + Environment.NewLine +
                             string.Format(_maximumLengthText, UidParameter.UITemplate.UiTemplateSize);
                return;
            }

            // When isUserModification is false, StatusCode is not written here.
            _currentValue = val;

            // Subsequent value changes (via UI input) makes it a Modified state
            if (isUserModification)
            {
                StatusCode = StatusCode.GoodEdited;
            }
        }

        /// <summary>
        /// Returns the value to use as a source for the semantic data type information as defined in the FMA_SPEC (Language ref).
        /// The value returned by this method shall be used the initialize the Value of String Type Information.
        /// </summary>
        /// <returns>Type string</returns>
        private StringDataT GetStringTypeInfo()
        {
            if (UidParameter.UITemplate == null)
            {
                Trace(TraceEventTypes.Error,
                    "layout update is received with invalid UiTemplate. Nodepath: " +
                    UidParameter.NodePath);
                // Without a usable template the type falls back to EUC. Update rejects such a
                // layout anyway, so only validation uses this value.
                return StringDataT.EUC;
            }

            var template = UidParameter.UITemplate.Item as StringTemplateT;

            if (template == null)
            {
                Trace(TraceEventTypes.Error, "Invalid UiTemplateType <{0}> is received for parameter of type string, " +
                                            "Expected StringTemplate. Nodepath: {1} ", UidParameter.UITemplate.Item, UidParameter.NodePath);
                return StringDataT.EUC;
            }

            return template.DataType;
        }

        /// <summary>
        /// Validates the string.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="stringType">The string type.</param>
        /// <returns>Invalid caharacter. </returns>
        private static char? ValidateString(string text, StringDataT stringType)
        {
            // Null and empty strings pass validation for every string type.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // VISIBLE and PASSWORD share EUC validation, and OCTET shares ASCII validation. Any
            // other type is accepted unchecked.
            switch (stringType)
            {
                case StringDataT.PACKED_ASCII:
                    return DataValidator.ValidatePackedAsciiString(text);
                case StringDataT.ASCII:
                case StringDataT.OCTET:
                    return DataValidator.ValidateAsciiString(text);
                case StringDataT.BITSTRING:
                    return DataValidator.ValidateBitString(text);
                case StringDataT.VISIBLE:
                case StringDataT.PASSWORD:
                case StringDataT.EUC:
                    return DataValidator.ValidateEuc(text);
                default:
                    return null;
            };
        }
    }
}
