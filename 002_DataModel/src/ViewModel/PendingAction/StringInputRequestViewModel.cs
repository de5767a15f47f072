/*
 * Edits the answer to a string input request. The maximum length comes from the request's string
 * type, or UInt32.MaxValue when no type is given, and the initial value must be a string variant
 * or the constructor throws. The current value is returned as a string variant when the answer is
 * built.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	public class StringInputRequestViewModel : InputRequestViewModelBase
	{
		uint _stringLength;
		string _currentValue = String.Empty;

		internal StringInputRequestViewModel(PendingActionViewModel pendingActionViewModel, DM::InputRequestT inputRequest)
			: base(pendingActionViewModel, inputRequest)
		{
			var inputType = null as DM::StringT;
			if (inputRequest.InputValue.Type != null && inputRequest.InputValue.Type.Item != null) {
				// This direct cast throws InvalidCastException if the type item is not a StringT.
				inputType = (DM::StringT)inputRequest.InputValue.Type.Item;
			}
			// UInt32.MaxValue stands for no declared limit.
			_stringLength = (inputType == null) ? UInt32.MaxValue : inputType.Length;

			var initialValue = inputRequest.InputValue.InitialValue;
			// Only a non-null item tagged as a String variant is accepted; any other initial value
			// throws, so the request is rejected at construction.
			if (initialValue.Item != null && initialValue.ItemElementName == DM::FdiVariantType.String) {
				Value = initialValue.Item.ToString();
			}
			else {
				throw new InvalidOperationException("Invalid initialValue for string input request.");
			}
		}

		public uint StringLength
		{
			get { return _stringLength; }
			set
			{
				if (_stringLength != value) {
					_stringLength = value;
					OnPropertyChanged("StringLength");
				}
			}
		}

		public string Value
		{
			get { return _currentValue; }
			set
			{
				// Null assignments are ignored, so the value never becomes null and GetInputValue
				// always sends a string.
				if (value != null) {
					_currentValue = value;
					OnPropertyChanged("Value");
				}
			}
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "FIXME")]
		internal override DM::VariantT GetInputValue()
		{
			// The length limit is not applied here; the value is sent exactly as currently held.
			return new DM::VariantT {
				Item = _currentValue,
				ItemElementName = DM::FdiVariantType.String,
			};
		}
	}
}
