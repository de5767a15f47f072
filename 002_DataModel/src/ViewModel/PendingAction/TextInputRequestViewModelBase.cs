using System;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	/// <summary>
	/// An input request whose value the user types as text: each text typed is parsed, and Next is enabled only
	/// while the text is a valid value.
	/// </summary>
	public abstract class TextInputRequestViewModelBase : InputRequestViewModelBase
	{
		string _value = String.Empty;
		bool _isValueValid;

		internal TextInputRequestViewModelBase(PendingActionViewModel pendingActionViewModel, DM::InputRequestT inputRequest)
			: base(pendingActionViewModel, inputRequest)
		{
		}

		public string Value
		{
			get { return _value; }
			set
			{
				// The same text is not parsed again, so validity and Next keep their state.
				if (_value == value)
					return;

				_value = value;
				IsValueValid = ParseValue(value);
				OnPropertyChanged("Value");
			}
		}

		public bool IsValueValid
		{
			get { return _isValueValid; }
			private set
			{
				// NextCommandEnabled is set before the equality check, so Next follows every parse
				// result even when IsValueValid itself does not change.
				NextCommandEnabled = value;
				if (_isValueValid == value)
					return;

				_isValueValid = value;
				OnPropertyChanged("IsValueValid");
			}
		}

		/// <summary>Shows the initial value, formatted, as a valid value.</summary>
		protected void SetInitialValue(string formattedValue)
		{
			// The fields are written directly: nothing is parsed, no change is raised and
			// NextCommandEnabled is not set here.
			_isValueValid = true;
			_value = formattedValue;
		}

		/// <summary>Parses the text typed and keeps its value when it is valid.</summary>
		/// <returns>true if the text is a valid value.</returns>
		protected abstract bool ParseValue(string text);
	}
}
