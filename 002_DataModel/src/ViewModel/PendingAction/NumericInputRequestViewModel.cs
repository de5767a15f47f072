/*
 * Holds a numeric or boolean value that the user types for an input request. The constructor fixes
 * the value's type from the request, converts the initial value and shows it formatted in the
 * user's culture. Each text the base class receives goes through ParseValue, which keeps the last
 * valid value. GetInputValue sends that value back typed, with integers as XML number text.
 */
using System;
using System.Globalization;
using System.Xml;
using Fdi.Ui.Common.Utilities;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	public class NumericInputRequestViewModel : TextInputRequestViewModelBase
	{
		readonly DM::FdiVariantType _valueType;
		readonly TypeCode _typeCode;
		object _currentValue;

		internal NumericInputRequestViewModel(PendingActionViewModel pendingActionViewModel, DM::InputRequestT inputRequest)
			: base(pendingActionViewModel, inputRequest)
		{
			var initialValue = inputRequest.InputValue.InitialValue;

			// A declared numeric type wins over the initial value's element name; an unknown
			// declared kind becomes None and is rejected below.
			if (inputRequest.InputValue.Type != null && inputRequest.InputValue.Type.Item is DM::NumericDataT) {
				_valueType = GetVariantType((DM::NumericDataT)inputRequest.InputValue.Type.Item);
			}
			else {
				_valueType = initialValue.ItemElementName;
			}

			_typeCode = GetTypeCode(_valueType);
			// Only the five kinds that GetTypeCode maps are allowed; any other variant type ends
			// here with an exception.
			if (_typeCode == TypeCode.Empty) {
				throw new InvalidOperationException("Invalid type for numeric input request: " + _valueType);
			}

			if (initialValue.Item == null) {
				throw new InvalidOperationException("Invalid initialValue for numeric input request.");
			}

			// The initial value is converted with the invariant culture, as data, while
			// FormatValue shows it in the current culture for editing.
			_currentValue = Convert.ChangeType(initialValue.Item, _typeCode, CultureInfo.InvariantCulture);
			SetInitialValue(FormatValue(_currentValue));
		}

		public DM::FdiVariantType ValueType
		{
			get { return _valueType; }
		}

		internal override DM::VariantT GetInputValue()
		{
			object item;
			// Integer and UnsignedInteger travel as XML text, so a long -5 becomes "-5"; Float,
			// Double and Boolean stay boxed values.
			switch (_valueType) {
				case DM::FdiVariantType.Integer:
					item = XmlConvert.ToString((long)_currentValue);
					break;
				case DM::FdiVariantType.UnsignedInteger:
					item = XmlConvert.ToString((ulong)_currentValue);
					break;
				default:
					item = _currentValue;
					break;
			}

			return new DM::VariantT {
				Item = item,
				ItemElementName = _valueType,
			};
		}

		string FormatValue(object value)
		{
			if (_typeCode == TypeCode.Boolean)
				return Convert.ToString(value, CurrentCulture);

			return Formatter.Printf(Formatter.GetDefaultEditFormat(_typeCode), value, CurrentCulture);
		}

		protected override bool ParseValue(string text)
		{
			object parsedValue = ParseNumber(text);
			// Invalid text leaves _currentValue at the last valid value; the base class then marks
			// the value invalid, which disables Next.
			if (parsedValue != null) {
				_currentValue = parsedValue;
			}
			return parsedValue != null;
		}

		object ParseNumber(string text)
		{
			if (String.IsNullOrEmpty(text))
				return null;

			if (_typeCode == TypeCode.Boolean) {
				bool booleanValue;
				return Boolean.TryParse(text.Trim(), out booleanValue) ? (object)booleanValue : null;
			}

			try {
				var parsedValue = Formatter.Scanf(Formatter.GetDefaultEditFormat(_typeCode), _typeCode, text, CurrentCulture);
				// A negative result for UInt64 makes ChangeType throw OverflowException, which,
				// like format and cast errors, counts as invalid text rather than escaping.
				return parsedValue == null ? null : Convert.ChangeType(parsedValue, _typeCode, CultureInfo.InvariantCulture);
			}
			catch (FormatException) {
				return null;
			}
			catch (InvalidCastException) {
				return null;
			}
			catch (OverflowException) {
				return null;
			}
		}

		static DM::FdiVariantType GetVariantType(DM::NumericDataT numericDataType)
		{
			switch (numericDataType) {
				case DM::NumericDataT.SignedInteger:
					return DM::FdiVariantType.Integer;
				case DM::NumericDataT.UnsignedInteger:
					return DM::FdiVariantType.UnsignedInteger;
				case DM::NumericDataT.FloatingPoint:
					return DM::FdiVariantType.Float;
				case DM::NumericDataT.Double:
					return DM::FdiVariantType.Double;
				case DM::NumericDataT.Boolean:
					return DM::FdiVariantType.Boolean;
				default:
					return DM::FdiVariantType.None;
			}
		}

		static TypeCode GetTypeCode(DM::FdiVariantType variantType)
		{
			switch (variantType) {
				case DM::FdiVariantType.Integer:
					return TypeCode.Int64;
				case DM::FdiVariantType.UnsignedInteger:
					return TypeCode.UInt64;
				case DM::FdiVariantType.Float:
					return TypeCode.Single;
				case DM::FdiVariantType.Double:
					return TypeCode.Double;
				case DM::FdiVariantType.Boolean:
					return TypeCode.Boolean;
				default:
					return TypeCode.Empty;
			}
		}
	}
}
