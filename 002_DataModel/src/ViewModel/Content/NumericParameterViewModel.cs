using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// View model for numeric parameters.
    /// </summary>
    internal sealed class NumericParameterViewModel : ParameterViewModelBase, INumericParameterViewModel
    {
        private readonly string _validRangesText;

        /// <summary>
        /// TypeCode.Empty marks an unsupported parameter type. In that case TypeCastValue returns
        /// null for every value.
        /// </summary>
        private readonly TypeCode _clrDataType;

        /// <summary>
        /// This is null when no factor is specified, and 0 and 1 are treated the same as null. The
        /// factor is fixed for the lifetime of the view model.
        /// </summary>
        private readonly double? _scalingFactor;

        private string _displayValue;

        /// <summary>
        /// This holds the device value in _clrDataType units, and the displayed text is this value
        /// times the scaling factor. For example, an unscaled value of 250 with factor 0.1 is shown
        /// as 25.
        /// </summary>
        private object _currentUnscaledValue;

        private IEnumerable<VariantOptionItem> _options;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericParameterViewModel"/> class.
        /// </summary>
        /// <param name="uidParameter">UID parameter</param>
        /// <param name="deviceContext">device context</param>
        /// <param name="parentLayoutViewModel">parent reference view model</param>
        /// <param name="rendererState">renderer state</param>
        /// <param name="isParameterInputRequest">Specifies whether the parameter validation information should be displayed in to the user.</param>
        internal NumericParameterViewModel(ParameterT uidParameter, DeviceContext deviceContext, LayoutViewModelBase parentLayoutViewModel, IUidRendererState rendererState, bool isParameterInputRequest)
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
            // A doomed view model leaves every field at its default, including _clrDataType as
            // Empty.
            if (IsDoomed)
            {
                return;
            }

            _validRangesText = GetLocalizedString(ResourceKey.ValidRangesTextKey);
            _clrDataType = ParameterTypeParser.GetClrDataType(FdiDataType, this.TemplateSize);
            if (_clrDataType == TypeCode.Empty)
            {
                // Parameter type is invalid.
                return;
            }

            _scalingFactor = uidParameter.ScalingFactorSpecified ? uidParameter.ScalingFactor : (double?)null;

            UpdateOptions(uidParameter);
        }

        /// <summary>
        /// Applies a layout update to the parameter.
        /// </summary>
        /// <param name="updatedLayout">updated layout</param>
        internal override void Update(object updatedLayout)
        {
            if (!ValidateLayoutUpdate(updatedLayout, out ParameterT parameter))
            {
                return;
            }

            var scalingFactor = parameter.ScalingFactorSpecified ? parameter.ScalingFactor : (double?)null;
            // The factor cannot change in place, because the stored unscaled value and the shown
            // text were built with it. A change marks the view model as doomed instead.
            if (scalingFactor != _scalingFactor)
            {
                Trace(TraceEventTypes.Warning, "Unexpected change of scaling factor.");
                SetDoomed();
                return;
            }

            base.Update(updatedLayout);
            Update(parameter);
        }

        /// <summary>
        /// Method updates the options, formats and the displayed value from the given parameter.
        /// </summary>
        /// <param name="parameter">updated parameter</param>
        private void Update(ParameterT parameter)
        {
            UpdateOptions(parameter);
            OnPropertyChanged(nameof(EditFormat));
            OnPropertyChanged(nameof(DisplayFormat));
            if (DataItem == null)
            {
                return;
            }

            // This flag is set while the stored value is rendered again with the new options and
            // formats.
            IsUpdatingServerValue = true;
            ValueUpdatedByServer(_currentUnscaledValue);
            IsUpdatingServerValue = false;

            // Any state other than the three listed is treated as user-modified, so the warning
            // status is re-evaluated against the new ranges and format.
            var isUserModification = ModificationState != ModificationState.Unknown
                && ModificationState != ModificationState.ModificationFailed
                && ModificationState != ModificationState.CompletingModification;
            // The displayed text is checked again against the updated ranges.
            UpdateChangeStateAndStatusInfo(_displayValue, isUserModification);
        }

        /// <summary>
        /// Gets the EditFormat specifier.
        /// </summary>
        public string EditFormat => UidParameter.EditFormat ?? string.Empty;

        /// <summary>
        /// Gets the DisplayFormat specifier.
        /// </summary>
        public string DisplayFormat => UidParameter.DisplayFormat ?? string.Empty;

        /// <summary>
        /// Gets the parameter type as CLR datatype.
        /// </summary>
        public TypeCode ClrDataType => _clrDataType;

        /// <summary>
        /// Gets or sets the display value.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                // HideValue only blanks the output. _displayValue is kept, so clearing the flag
                // shows the value again.
                return DisplayOptions.HasFlag(DisplayOptions.HideValue) ? string.Empty : _displayValue;
            }

            set
            {
                _displayValue = value;
                OnPropertyChanged(nameof(DisplayValue));
            }
        }

        /// <summary>
        /// Gets the array of ENUM options.
        /// </summary>
        public IEnumerable<VariantOptionItem> Options => _options;

        /// <summary>
        /// Method updates the modification state and status information from given text after modification.
        /// </summary>
        /// <param name="text">text which has to be parsed and checked for data type mismatch and out of range.</param>
        public void UpdateChangeStateAndStatusInfoAfterModification(string text)
        {
            UpdateChangeStateAndStatusInfo(text, true);
        }

        /// <summary>
        /// Parses the given text and get its corresponding value.
        /// </summary>
        /// <param name="text">text to be parsed</param>
        /// <param name="isTypeMismatch">specifies whether the value is type mismatch or not</param>
        /// <param name="isOutOfRange">specifies whether the value is out of range or not</param>
        /// <returns>value from the given text</returns>
        public object ParseValue(string text, out bool isTypeMismatch, out bool isOutOfRange)
        {
            isOutOfRange = false;
            if (string.IsNullOrEmpty(text))
            {
                _currentUnscaledValue = null;
                isTypeMismatch = true;
                return null;
            }

            // An exact, case-sensitive option label takes precedence over numeric parsing. The
            // option's value skips the type checks but is still range-checked.
            var variantOption = _options?.FirstOrDefault(x => x.Label == text);
            if (variantOption != null)
            {
                _currentUnscaledValue = variantOption.Value;
            }
            else
            {
                try
                {
                    var format = GetFormatSpecifier();
                    // With a real scaling factor the user sees scaled, possibly fractional
                    // numbers, so the text is parsed as double whatever the device type is. For
                    // example, with factor 0.5 and type Int32, the text "2.5" is accepted and
                    // unscales to 5.
                    object parsedValue = _scalingFactor.HasValue && _scalingFactor.Value != 0 && _scalingFactor.Value != 1
                        ? Formatter.Scanf(format, TypeCode.Double, text, CurrentCulture)
                        : Formatter.Scanf(format, _clrDataType, text, CurrentCulture);

                    // Unscaling multiplies by the reciprocal of the factor. For example, with
                    // factor 0.1 the text "25" becomes 25 × 10 = 250.
                    if (!CreateUnScaledValue(parsedValue, out var unscaledValue))
                    {
                        _currentUnscaledValue = null;
                        isTypeMismatch = true;
                        return null;
                    }

                    // The value is converted to the device type. Fractional values are rounded to
                    // the nearest even integer, so 250.5 becomes 250. A value outside the type's
                    // range throws OverflowException, which is reported as a type mismatch.
                    _currentUnscaledValue = TypeCastValue(unscaledValue);
                    if (_currentUnscaledValue == null)
                    {
                        isTypeMismatch = true;
                        return null;
                    }

                    // Even a successfully converted value is rejected if it does not fit the
                    // parameter's template size.
                    if (!DataValidator.IsValidEddValue(_currentUnscaledValue, TemplateSize))
                    {
                        isTypeMismatch = true;
                        return null;
                    }
                }
                catch (Exception)
                {
                    isTypeMismatch = true;
                    return null;
                }
            }

            isTypeMismatch = false;
            // A range violation is reported separately from a type mismatch and is only evaluated
            // when the text parsed.
            isOutOfRange = !DataValidator.CheckRanges(_currentUnscaledValue, UidParameter.RangeList);
            return _currentUnscaledValue;
        }

        /// <summary>
        /// Method handles the changes after receiving new value from server for the parameter.
        /// </summary>
        /// <param name="serverValue">value received from server</param>
        protected override void ValueUpdatedByServer(object serverValue)
        {
            if (DataItem == null)
            {
                return;
            }

            if (serverValue == null)
            {
                _currentUnscaledValue = null;
                // A null server value blanks the text unless a user edit is pending, so text the
                // user has typed is not wiped out.
                if (ModificationState != ModificationState.ModificationPending)
                {
                    DisplayValue = string.Empty;
                }

                return;
            }

            object unscaledValue;
            try
            {
                // On a failed conversion the previous value and text stay as they are.
                unscaledValue = TypeCastValue(serverValue);
                if (unscaledValue == null)
                {
                    Trace(TraceEventTypes.Warning, "Invalid value received for parameter. Nodepath:{0}, ExpectedType: {1}, ActualType:{2}", UidParameter.NodePath, FdiDataType, Type.GetTypeCode(serverValue.GetType()));
                    return;
                }
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Warning, "Invalid value received for parameter. Nodepath:{0}, Exception:{1}", UidParameter.NodePath, ex.Message);
                return;
            }

            _currentUnscaledValue = unscaledValue;

            VariantOptionItem variantOption = null;
            if (_currentUnscaledValue != null && _options != null)
            {
                // A value that matches an option is displayed by its label rather than as a
                // number.
                variantOption = _options.FirstOrDefault(option => AreEqual(option.Value, _currentUnscaledValue));
            }

            if (variantOption != null)
            {
                DisplayValue = variantOption.Label;
                return;
            }

            if (_currentUnscaledValue == null)
            {
                DisplayValue = string.Empty;
                return;
            }

            PrepareScaledValueAndUpdateDisplay();
        }

        /// <summary>
        /// Method called when the focus changes.
        /// </summary>
        protected override void OnFocusChanged()
        {
            // Focus switches between the edit and display format, so the text is rendered again in
            // the format for the new focus state.
            if (_currentUnscaledValue == null)
            {
                return;
            }

            VariantOptionItem variantOption = null;
            if (_currentUnscaledValue != null && _options != null)
            {
                variantOption = _options.FirstOrDefault(option => AreEqual(option.Value, _currentUnscaledValue));
            }

            if (variantOption != null)
            {
                IsUpdatingServerValue = true;
                DisplayValue = variantOption.Label;
                IsUpdatingServerValue = false;
            }
            else if (DataItem != null)
            {
                if (DataItem.StatusCode == StatusCode.UncertainInitialValue && _currentUnscaledValue == null)
                {
                    return;
                }

                IsUpdatingServerValue = true;
                PrepareScaledValueAndUpdateDisplay();
                IsUpdatingServerValue = false;
            }
        }

        /// <summary>
        /// Method called when the display options changes.
        /// </summary>
        protected override void OnDisplayOptionsChanged()
        {
            base.OnDisplayOptionsChanged();
            OnPropertyChanged(nameof(DisplayValue));
        }

        /// <summary>
        /// Method apply the scaling factor to the server received values and updates the display text.
        /// </summary>
        private void PrepareScaledValueAndUpdateDisplay()
        {
            var format = GetFormatSpecifier();
            if (CreateScaledValue(_currentUnscaledValue, out var scaledValue))
            {
                // For a float parameter without an explicit format, the scaled double is narrowed
                // back to float so default formatting drops double artefacts. For example, 1.1f ×
                // 10 as a double is 11.000000238…, which narrows to 11.
                if (_clrDataType == TypeCode.Single && !IsFormatStringSpecified())
                {
                    try
                    {
                        scaledValue = TypeCastValue(scaledValue);
                    }
                    catch (OverflowException ex)
                    {
                        Trace(TraceEventTypes.Warning, "After applying the scaling factor, parameter value is out of its data type allowed range. Nodepath:{0}, Datatype:{1}, Value:{2}, Exception:{3}", UidParameter.NodePath, _clrDataType, scaledValue, ex.Message);
                        scaledValue = null;
                    }
                }

                // A null scaled value, such as one from an unsupported boxed type, leaves the
                // previous text in place.
                if (scaledValue != null)
                {
                    DisplayValue = Formatter.Printf(format, scaledValue, CurrentCulture);
                }
            }
        }

        /// <summary>
        /// Method updates the modification state and status information from given text.
        /// </summary>
        /// <param name="text">text which has to be parsed and checked for data type mismatch and out of range.</param>
        /// <param name="isUserModification">specifies whether the method is called on user modification of the parameter</param>
        private void UpdateChangeStateAndStatusInfo(string text, bool isUserModification)
        {
            bool isTypeMismatch, isOutOfRange;
            if (string.IsNullOrEmpty(text))
            {
                isTypeMismatch = true;
                isOutOfRange = false;
            }
            else
            {
                // ParseValue also updates _currentUnscaledValue as a side effect, even when the
                // result is not used for the status.
                ParseValue(text, out isTypeMismatch, out isOutOfRange);
            }

            // Calls that are not user modifications only parse; the status stays unchanged.
            if (isUserModification)
            {
                if (isTypeMismatch)
                {
                    // A type mismatch takes precedence over the range check.
                    StatusCode = StatusCode.WarningInvalidParameterValue;
                }
                else if (isOutOfRange)
                {
                    var ranges = BuildRangesText();
                    StatusCode = StatusCode.WarningOutOfRangeParameterValue;
                    // This appends a line filled from _validRangesText with the ranges text, for
                    // example "[0-100], [200-300]".
                    StatusInfo = StatusInfoFromStatusCode(StatusCode) + Environment.NewLine + string.Format(_validRangesText, ranges);
                }
                else
                {
                    StatusCode = StatusCode.Ok;
                }
            }
        }

        /// <summary>
        /// Method updates the options.
        /// </summary>
        private void UpdateOptions(ParameterT parameter)
        {
            // Without a numeric template the existing options are kept unchanged.
            NumericTemplateT template = parameter.UITemplate.Item as NumericTemplateT;
            if (template == null)
            {
                Trace(TraceEventTypes.Warning, "layout update is received with invalid UiTemplate. Nodepath: {0}", parameter.NodePath);
                return;
            }

            if (template.Options != null && template.Options.Option != null)
            {
                _options = CreateVariantOptions(template);
            }
            else
            {
                _options = null;
            }

            // This flag is set while the new options are announced to the view.
            IsUpdatingServerValue = true;
            OnPropertyChanged(nameof(Options));
            IsUpdatingServerValue = false;
        }

        /// <summary>
        /// Method updates the variant options.
        /// </summary>
        /// <param name="numericTemplateT">Numeric template info</param>
        /// <returns>collection of user readable variant option strings.</returns>
        private IEnumerable<VariantOptionItem> CreateVariantOptions(NumericTemplateT numericTemplateT)
        {
            // Options whose value cannot be converted are skipped individually rather than
            // discarding the whole list.
            List<VariantOptionItem> variantOptions = new List<VariantOptionItem>();
            foreach (var option in numericTemplateT.Options.Option)
            {
                object value = ConvertVariantToValue(option.Value);
                if (value == null)
                {
                    Trace(TraceEventTypes.Warning, "Invalid Numeric option is received!. Value: " + option.Value?.ToString());
                    continue;
                }

                variantOptions.Add(new VariantOptionItem(option.Label, option.Help, value));
            }

            return variantOptions;
        }

        /// <summary>
        /// Converts the <see cref="VariantT"/> value to underlying type.
        /// </summary>
        /// <param name="variant">Variant info</param>
        /// <returns>converted value</returns>
        private object ConvertVariantToValue(VariantT variant)
        {
            try
            {
                // Only numeric variant kinds can be option values.
                if (variant.ItemElementName == FdiVariantType.None || variant.ItemElementName == FdiVariantType.Date || variant.ItemElementName == FdiVariantType.DateTime || variant.ItemElementName == FdiVariantType.Duration || variant.ItemElementName == FdiVariantType.String || variant.ItemElementName == FdiVariantType.Time)
                {
                    Trace(TraceEventTypes.Warning, "Invalid Variant value received for Numeric type parameter. Type {0}", variant.ItemElementName);
                    return null;
                }

                // Float options are rejected for a double parameter and double options for a float
                // parameter. Otherwise option values would not compare equal to device values.
                if ((_clrDataType == TypeCode.Single && variant.ItemElementName == FdiVariantType.Double) || (_clrDataType == TypeCode.Double && variant.ItemElementName == FdiVariantType.Float))
                {
                    Trace(TraceEventTypes.Warning, "Invalid variantoption value is received. Expected type{0}, Actual type:{1} ", _clrDataType, variant.ItemElementName);
                    return null;
                }

                // The invariant culture matches the culture-independent XML number format that
                // XmlConvert parses.
                var optionValue = Convert.ToString(variant.Item, CultureInfo.InvariantCulture);
                if (string.IsNullOrEmpty(optionValue))
                {
                    return null;
                }

                object convertedValue = null;
                switch (variant.ItemElementName)
                {
                    case FdiVariantType.Double:
                        convertedValue = System.Xml.XmlConvert.ToDouble(optionValue);
                        break;
                    case FdiVariantType.Float:
                        convertedValue = System.Xml.XmlConvert.ToSingle(optionValue);
                        break;
                    case FdiVariantType.Integer:
                        convertedValue = System.Xml.XmlConvert.ToInt64(optionValue);
                        break;
                    case FdiVariantType.UnsignedInteger:
                        convertedValue = System.Xml.XmlConvert.ToUInt64(optionValue);
                        break;
                }

                // Casting to the device type keeps option values the same type as device values,
                // which AreEqual relies on. A value out of range, such as 300 for a Byte
                // parameter, throws, and the option is dropped.
                return TypeCastValue(convertedValue);
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Warning, "Invalid numeric option value received. Exception:{0} Type: {1}  Value: {2}", ex.Message, variant.ItemElementName, variant.Item);
                return null;
            }
        }

        /// <summary>
        /// Creates the scaled value using <see cref="NumericParameterViewModel._scalingFactor"/>.
        /// </summary>
        /// <param name="value">value received from server</param>
        /// <param name="scaledValue">scaled value</param>
        /// <returns>true if scaling for the value is done successfully, otherwise false.</returns>
        private bool CreateScaledValue(object value, out object scaledValue)
        {
            try
            {
                // A factor of 0 or 1 means no scaling, which also keeps unscaling from dividing by
                // zero. When scaling applies, the result is always a double, for example 250 × 0.1
                // = 25.0.
                if (_scalingFactor.HasValue && _scalingFactor.Value != 0 && _scalingFactor.Value != 1)
                {
                    scaledValue = Multiply(value, _scalingFactor.Value);
                    return true;
                }

                scaledValue = value;
                return true;
            }
            catch (OverflowException)
            {
                scaledValue = null;
                return false;
            }
            catch (Exception)
            {
                scaledValue = null;
                return false;
            }
        }

        /// <summary>
        /// Creates the unscaled value using <see cref="NumericParameterViewModel._scalingFactor"/>.
        /// </summary>
        /// <param name="value">value updated by user after applying scaling factor</param>
        /// <param name="unscaledValue">unscaled value which has to be sent to server</param>
        /// <returns>true if unscaling for the value is done successfully, otherwise false.</returns>
        private bool CreateUnScaledValue(object value, out object unscaledValue)
        {
            if (value == null)
            {
                unscaledValue = null;
                return false;
            }

            try
            {
                if (_scalingFactor.HasValue && _scalingFactor.Value != 0 && _scalingFactor.Value != 1)
                {
                    unscaledValue = Multiply(value, 1 / _scalingFactor.Value);
                }
                else
                {
                    unscaledValue = value;
                }

                return true;
            }
            catch (OverflowException)
            {
                unscaledValue = null;
                return false;
            }
            catch (Exception)
            {
                unscaledValue = null;
                return false;
            }
        }

        /// <summary>
        /// Method performs the multiplication of the given value with the given factor.
        /// </summary>
        /// <param name="value">value which needs to be multipled</param>
        /// <param name="factor">factor value</param>
        /// <returns>multiplied result with factor value.</returns>
        private static double? Multiply(object value, double factor)
        {
            // Every supported numeric type is widened to double. Integers above 2^53 lose
            // precision, and any other type, including decimal, yields null.
            if (value is byte byteval)
            {
                return byteval * factor;
            }

            if (value is sbyte sbyteval)
            {
                return sbyteval * factor;
            }

            if (value is ushort ushortval)
            {
                return ushortval * factor;
            }

            if (value is short shortval)
            {
                return shortval * factor;
            }

            if (value is uint uintval)
            {
                return uintval * factor;
            }

            if (value is int intval)
            {
                return intval * factor;
            }

            if (value is ulong ulongval)
            {
                return ulongval * factor;
            }

            if (value is long longval)
            {
                return longval * factor;
            }

            if (value is float floatval)
            {
                return floatval * factor;
            }

            if (value is double doubleval)
            {
                return doubleval * factor;
            }

            return null;
        }

        /// <summary>
        /// Converts the string to the model datatype.
        /// </summary>
        /// <param name="value">received object from device.</param>
        /// <returns>property value</returns>
        private object TypeCastValue(object value)
        {
            // Convert rounds fractional values to the nearest even integer and throws
            // OverflowException when a value is out of range. A null value converts to zero.
            switch (_clrDataType)
            {
                case TypeCode.Byte:
                    return Convert.ToByte(value);
                case TypeCode.SByte:
                    return Convert.ToSByte(value);
                case TypeCode.Int16:
                    return Convert.ToInt16(value);
                case TypeCode.UInt16:
                    return Convert.ToUInt16(value);
                case TypeCode.Int32:
                    return Convert.ToInt32(value);
                case TypeCode.UInt32:
                    return Convert.ToUInt32(value);
                case TypeCode.Int64:
                    return Convert.ToInt64(value);
                case TypeCode.UInt64:
                    return Convert.ToUInt64(value);
                case TypeCode.Single:
                    return Convert.ToSingle(value);
                case TypeCode.Double:
                    {
                        // A float is refused for a double parameter, so float-typed values never
                        // compare as doubles.
                        return value is float ? null : Convert.ToDouble(value);
                    }
            }

            // Invalid type.            
            return null;
        }

        /// <summary>
        /// Precondition: both values are already of _clrDataType. The float and double unboxing
        /// casts throw otherwise, and the integer CompareTo calls throw ArgumentException for
        /// mismatched boxed types.
        /// </summary>
        private bool AreEqual(object value1, object value2)
        {
            // No need to check the types as we already aligned the datatypes of the values. We assume that the given values can be compare-able.
            if (!(value1 is IComparable comparableVal1) || !(value2 is IComparable comparableVal2))
            {
                return false;
            }

            if (_clrDataType == TypeCode.Single)
            {
                return DataValidator.Compare((float)value1, (float)value2) == 0;
            }

            if (_clrDataType == TypeCode.Double)
            {
                return DataValidator.Compare((double)value1, (double)value2) == 0;
            }

            // Use the default comparable interface method for the remaining datatypes. Because the values are numeric types and checked for their comparablility.
#pragma warning disable HAA0601 // Value type to reference type conversion causing boxing allocation
            return comparableVal1.CompareTo(comparableVal2) == 0;
#pragma warning restore HAA0601 // Value type to reference type conversion causing boxing allocation
        }

        /// <summary>
        /// Method creates the text representation of the ranges.
        /// </summary>
        /// <returns>text representation of the ranges.</returns>
        private string BuildRangesText()
        {
            // Bounds are parsed from their XML text and scaled into display units, so the message
            // uses the numbers the user types. For example, with factor 0.1 the range 0 to 1000
            // reads "[0-100]". A bound that cannot be parsed is printed empty, as in "[-100]".
            string ranges = string.Empty;
            if (UidParameter.RangeList != null && UidParameter.RangeList.Range != null && UidParameter.RangeList.Range.Any())
            {
                foreach (var range in UidParameter.RangeList.Range)
                {
                    try
                    {
                        object min = null;
                        object max = null;
                        if (Formatter.TryParseXmlStringToValue(Convert.ToString(range.MinimumValue.Item, CultureInfo.InvariantCulture), range.MinimumValue.ItemElementName, out var minValue))
                        {
                            CreateScaledValue(minValue, out min);
                        }

                        if (Formatter.TryParseXmlStringToValue(Convert.ToString(range.MaximumValue.Item, CultureInfo.InvariantCulture), range.MaximumValue.ItemElementName, out var maxValue))
                        {
                            CreateScaledValue(maxValue, out max);
                        }

                        if (min == null && max == null)
                        {
                            continue;
                        }

                        ranges += string.Format("[{0}-{1}], ", min, max);
                    }
                    catch (Exception)
                    {
                        // Ignore any invalid ranges
                    }
                }
            }

            // The trailing separator is removed. With no usable range the result is an empty
            // string.
            ranges = ranges.TrimEnd(',', ' ');

            return ranges;
        }

        /// <summary>
        /// Method get the format specifier for the numeric value according to DD.
        /// </summary>
        /// <returns>edit format as such from DD if specifier is specified, otherwise edit meta data will be returned as default.</returns>
        private string GetFormatSpecifier()
        {
            // When unfocused or read-only, the display format is used, falling back to the type
            // default. When focused and editable, the edit format is used, then the display
            // format, then the default edit format.
            if (!IsFocused || IsReadOnly)
            {
                return string.IsNullOrEmpty(DisplayFormat) ? Formatter.GetDefaultDisplayFormat(ClrDataType) : DisplayFormat;
            }

            return string.IsNullOrEmpty(EditFormat) ? (string.IsNullOrEmpty(DisplayFormat) ? Formatter.GetDefaultEditFormat(ClrDataType) : DisplayFormat) : EditFormat;
        }

        /// <summary>
        /// Method checks whether the format is specified or not according to DD.
        /// </summary>
        /// <returns>true if format is specified, otherwise false.</returns>
        private bool IsFormatStringSpecified()
        {
            // This mirrors the fallback order of GetFormatSpecifier and reports whether a format
            // from the parameter itself would be used.
            if (!IsFocused || IsReadOnly)
            {
                return !string.IsNullOrEmpty(DisplayFormat);
            }

            return !string.IsNullOrEmpty(EditFormat) || !string.IsNullOrEmpty(DisplayFormat);
        }
    }
}
