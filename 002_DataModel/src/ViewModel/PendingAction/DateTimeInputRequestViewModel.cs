/*
 * Asks the user of a pending action for a date, a time, a date and time, or a duration, entered as
 * text. The constructor picks the value kind from the declared date-time type, or else from the
 * element name of the initial value. It then seeds both a DateTime and a TimeSpan from the initial
 * value and shows it formatted for the current culture. Text accepted by ParseValue updates only
 * the field that matches the kind, and GetInputValue packs that field back into a variant of the
 * same kind.
 */
using System;
using System.Globalization;
using System.Xml;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	public class DateTimeInputRequestViewModel : TextInputRequestViewModelBase
	{
		readonly DM::FdiVariantType _valueType;
		DateTime _currentDateTime;
		TimeSpan _currentDuration;

		internal DateTimeInputRequestViewModel(PendingActionViewModel pendingActionViewModel, DM::InputRequestT inputRequest)
			: base(pendingActionViewModel, inputRequest)
		{
			var initialValue = inputRequest.InputValue.InitialValue;

			// A declared date-time type takes precedence over the initial value's element name;
			// for example, TimeValue is mapped to Time by GetVariantType.
			if (inputRequest.InputValue.Type != null && inputRequest.InputValue.Type.Item is DM::DateTimeDataT) {
				_valueType = GetVariantType((DM::DateTimeDataT)inputRequest.InputValue.Type.Item);
			}
			else {
				_valueType = initialValue.ItemElementName;
			}

			// A DateTime initial value also seeds the duration from its time of day, so a value at
			// 14:30 gives a duration of 14:30:00.
			if (initialValue.Item is DateTime) {
				_currentDateTime = (DateTime)initialValue.Item;
				_currentDuration = _currentDateTime.TimeOfDay;
			}
			else if (initialValue.Item is string && initialValue.ItemElementName == DM::FdiVariantType.Duration) {
				_currentDuration = XmlConvert.ToTimeSpan((string)initialValue.Item);
				_currentDateTime = new DateTime(_currentDuration.Ticks);
			}
			else {
				// Any other initial value makes construction fail.
				throw new InvalidOperationException("Invalid initialValue for date time input request.");
			}

			SetInitialValue(FormatValue());
		}

		public DM::FdiVariantType ValueType
		{
			get { return _valueType; }
		}

		internal override DM::VariantT GetInputValue()
		{
			object item;
			switch (_valueType) {
				case DM::FdiVariantType.Duration:
					// A duration is returned in the same XML duration form it was received in,
					// while a date drops its time part.
					item = XmlConvert.ToString(_currentDuration);
					break;
				case DM::FdiVariantType.Date:
					item = _currentDateTime.Date;
					break;
				default:
					item = _currentDateTime;
					break;
			}

			return new DM::VariantT {
				Item = item,
				ItemElementName = _valueType,
			};
		}

		string FormatValue()
		{
			switch (_valueType) {
				case DM::FdiVariantType.Duration:
					return _currentDuration.ToString("g", CurrentCulture);
				case DM::FdiVariantType.Date:
					return _currentDateTime.ToString("d", CurrentCulture);
				case DM::FdiVariantType.Time:
					return _currentDateTime.ToString("T", CurrentCulture);
				default:
					return _currentDateTime.ToString("G", CurrentCulture);
			}
		}

		protected override bool ParseValue(string text)
		{
			if (String.IsNullOrEmpty(text))
				return false;

			if (_valueType == DM::FdiVariantType.Duration) {
				TimeSpan duration;
				if (!TimeSpan.TryParse(text, CurrentCulture, out duration))
					return false;

				_currentDuration = duration;
				return true;
			}

			DateTime dateTime;
			// NoCurrentDateDefault gives text holding only a time the minimum date instead of
			// today's date.
			if (!DateTime.TryParse(text, CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out dateTime))
				return false;

			_currentDateTime = dateTime;
			return true;
		}

		static DM::FdiVariantType GetVariantType(DM::DateTimeDataT dateTimeDataType)
		{
			switch (dateTimeDataType) {
				case DM::DateTimeDataT.Date:
					return DM::FdiVariantType.Date;
				case DM::DateTimeDataT.Time:
				case DM::DateTimeDataT.TimeValue:
					return DM::FdiVariantType.Time;
				case DM::DateTimeDataT.Duration:
					return DM::FdiVariantType.Duration;
				default:
					return DM::FdiVariantType.DateTime;
			}
		}
	}
}
