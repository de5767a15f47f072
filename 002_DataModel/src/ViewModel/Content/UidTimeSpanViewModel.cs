/*
 * Displays and parses time-span parameters. Durations and other non-time-value templates use a
 * fixed day-to-microsecond pattern and TimeSpan's own parsing, with edits merged into the stored
 * value part by part and capped at EddDurationMax. Time values either go through a scale factor,
 * shown as a number via Formatter.Printf and read back with Formatter.Scanf, or are turned into a
 * DateTime from their ticks and formatted with a CLR pattern built from the parameter's time
 * format. Each layout update refreshes these formats and replays the stored value through
 * ValueUpdatedByServer, so the display follows the latest template.
 */
using System;
using System.Linq;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui.ViewModel.Content
{
    internal sealed class UidTimeSpanViewModel : DateTimeOrTimestampParameterViewModelBase
    {
        private string _formatString;
        private string _editModeFormatString;

        /// <summary>
        /// Marks which parts of a typed duration replace the stored value in GetFormattedTimeSpan;
        /// parts without a flag are kept from the server value.
        /// </summary>
        [Flags]
        private enum TimeSpanPart
        {
            Days = 1,
            Hours = 2,
            Minutes = 4,
            Seconds = 8,
            Milliseconds = 16
        }

        /// <summary>
        /// Filled by SetTimeSpanParts only for duration-style templates; it stays zero for time
        /// values, which never reach the merge.
        /// </summary>
        private TimeSpanPart _timeSpanParts;

        /// <summary>
        /// Last value from the server or accepted from input; it is kept when the server sends null
        /// or a value of another type.
        /// </summary>
        private TimeSpan? _currentValue;
        /// <summary>
        /// Fallback patterns, used when the EDD time format is missing or cannot be turned into a
        /// valid CLR pattern.
        /// </summary>
        private const string _defaultTimeFormat = "HH\\:mm\\:ss";
        private const string _editModedefaultTimeFormat = "%H\\:%m\\:%s";

        /// <summary>
        /// Upper bound for parsed durations; larger input is rejected as a type mismatch.
        /// </summary>
        private static readonly TimeSpan EddDurationMax = new TimeSpan(65535, 23, 59, 59, 999);

        internal UidTimeSpanViewModel(ParameterT uidParameter, DeviceContext deviceContext,
            Fdi.Ui.ViewModel.Layout.LayoutViewModelBase parentLayoutViewModel, IUidRendererState rendererState, bool isParameterInputRequest)
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
            // A doomed view model skips format setup, leaving both format strings null.
            if (IsDoomed)
            {
                return;
            }

            // note: UiTemplateType.DateValue and UiTemplateType.Time_of_day_Value handled
            // by DateTimeParameterViewModel
            switch (UiTemplateType)
            {
                // Duration and every other template share one fixed pattern; its edit form drops
                // the leading zeros on hours, minutes and seconds.
                case UiTemplateType.Duration:
                    _formatString = "d\\:hh\\:mm\\:ss\\.ffffff";
                    _editModeFormatString = "d\\:%h\\:%m\\:%s\\.ffffff";
                    SetTimeSpanParts(_formatString);
                    break;
                case UiTemplateType.TimeValue:
                    UpdateTimeValueFormatStrings();
                    break;
                default:
                    _formatString = "d\\:hh\\:mm\\:ss\\.ffffff";
                    _editModeFormatString = "d\\:%h\\:%m\\:%s\\.ffffff";
                    SetTimeSpanParts(_formatString);
                    break;
            }
        }

        public override string FormatString
        {
            get
            {
                return _formatString;
            }
        }

        internal override void Update(object updatedLayout)
        {
            // Runs the base update first and stops if that left the view model doomed.
            base.Update(updatedLayout);

            if (IsDoomed)
            {
                return;
            }

            if (UiTemplateType == UiTemplateType.TimeValue)
            {
                // note: even though fromat strings might have been updated in Base.Update
                // we still need to check Timevalue as current value needs tobe converted
                // with scaling factor
                UpdateTimeValueFormatStrings();
            }

            IsUpdatingServerValue = true;
            ValueUpdatedByServer(_currentValue);
            IsUpdatingServerValue = false;

            // The change state is hidden for any modification state other than None,
            // ModificationFailed or CompletingModification.
            var hideChangeState = (ModificationState != ModificationState.None &&
                ModificationState != ModificationState.ModificationFailed &&
                ModificationState != ModificationState.CompletingModification);
            UpdateChangeStateAndStatusInfo(DisplayValue, hideChangeState);
        }

        /// <summary>
        /// Only a TimeSpan updates the stored value; null and other types leave it as it was, and
        /// while a modification is pending the shown text is not cleared.
        /// </summary>
        protected override void ValueUpdatedByServer(object serverValue)
        {
            try
            {
                TimeSpan? timeSpan = serverValue as TimeSpan?;
                if (timeSpan != null)
                {
                    _currentValue = timeSpan;
                    if (UiTemplateType == UiTemplateType.TimeValue)
                    {
                        if(UidParameter.TimeScaleSpecified)
                        {
                            double? scaledValue = GetScaledTimeValue(timeSpan.Value);
                            if(scaledValue == null)
                            {
                                DisplayValue = string.Empty;
                                return;
                            }

                            var scaledFormatString = GetFormatSpecifier();
                            DisplayValue = Formatter.Printf(scaledFormatString, scaledValue, CurrentCulture);
                        }
                        else
                        {
                            // DateTime ticks count from its minimum value, so a span of 1 h 30 min
                            // formats as 01:30:00 under the default pattern; a negative span
                            // throws and lands in the catch with empty text.
                            DateTime date = new DateTime(timeSpan.Value.Ticks);
                            DisplayValue = date.ToString(_formatString, CurrentCulture);
                        }  
                    }
                    else
                    {
                        // Other templates use TimeSpan's constant format, for example 1 day and 2
                        // hours as 1.02:00:00, rather than FormatString.
                        DisplayValue = timeSpan.Value.ToString();
                    }
                }
                else if (ModificationState != ModificationState.ModificationPending)
                {
                    DisplayValue = string.Empty;
                    if (serverValue != null)
                    {
                        Trace(TraceEventTypes.Warning, "Expected value of type DateTime. Recieved value of type " + serverValue.GetType().FullName);
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayValue = string.Empty;
                Trace(TraceEventTypes.Warning, "Failed to format datetime to string. Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the parsed TimeSpan or null; failure sets isTypeMismatch, and a successful parse
        /// sets isOutOfRange from the check against the parameter's range list.
        /// </summary>
        public override object ParseValue(string text, out bool isTypeMismatch, out bool isOutOfRange)
        {
            if (string.IsNullOrEmpty(text))
            {
                isTypeMismatch = true;
                isOutOfRange = false;
                return null;
            }

            try
            {
                isTypeMismatch = false;
                isOutOfRange = true;
                TimeSpan? newValue;

                if (UiTemplateType == UiTemplateType.TimeValue)
                {
                    if(UidParameter.TimeScaleSpecified)
                    {
                        var scaledValue = Formatter.Scanf(GetFormatSpecifier(), TypeCode.Double, text, CurrentCulture) as double?;
                        // Unreadable, negative or unconvertible numbers return null with both
                        // flags left true.
                        if (scaledValue == null)
                        {
                            isTypeMismatch = true;
                            return null;
                        }

                        if(scaledValue.Value < 0.0)
                        {
                            isTypeMismatch = true;
                            return null;
                        }

                        var scaledTimeSpan = GetTimeSpanValue(scaledValue.Value);
                        if (scaledTimeSpan == null)
                        {
                            isTypeMismatch = true;
                            return null;
                        }

                        newValue = scaledTimeSpan;
                    }
                    else
                    {
                        if (!ParseDateTime(text, out var time))
                        {
                            isTypeMismatch = true;
                            isOutOfRange = false;
                            return null;
                        }

                        // DeviceCommunicator.PrepareDataRecords
                        // -> DataCoverter.SerializeTimespan expects Timespan not datetime
                        // so do a simple conversion without any time zone adjustments
                        newValue = new TimeSpan(time.Value.Ticks);
                    }
                }
                else
                {
                    TimeSpan time;
                    // TimeSpan.TryParse reads a bare number as days: "5" is five days, while
                    // "1:02:03" is one hour, two minutes and three seconds.
                    if (!TimeSpan.TryParse(text, out time))
                    {
                        isTypeMismatch = true;
                        isOutOfRange = false;
                        return null;
                    }

                    // note: For Duration parameter the minimum time unit can be days(upper limit for input) so we cannot
                    // use the input time as such. We need to modify only the values filled by the user in edit box and keep rest of 
                    // the timespan parts like days or hours unchanged if the user has filled add fill only hours and seconds
                    newValue = GetFormattedTimeSpan(_currentValue, time);

                    if (newValue.Value > EddDurationMax)
                    {
                        isTypeMismatch = true;
                        isOutOfRange = false;
                        return null;
                    }
                }

                // The value is stored even when it then fails the range check, so later display
                // and merges start from it.
                _currentValue = newValue;
                isOutOfRange = !DataValidator.CheckRanges(_currentValue, UidParameter.RangeList);
                return _currentValue;
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Warning, "Failed to process datetime input. Exception:" + ex.Message);
                isOutOfRange = false;
                isTypeMismatch = true;
                return null;
            }
        }

        /// <summary>
        /// Leaves the text alone when there is no value or the data item is marked modified;
        /// otherwise only scaled time values are reformatted.
        /// </summary>
        protected override void OnFocusChanged()
        {
            if (_currentValue == null)
            {
                return;
            }

            if (DataItem != null)
            {
                if((uint)DataItem.StatusCode == (uint)DataItemStatus.Modified)
                {
                    return;
                }

                if (UiTemplateType == UiTemplateType.TimeValue && UidParameter.TimeScaleSpecified)
                {
                    var scaledValue = GetScaledTimeValue(_currentValue.Value);
                    if (scaledValue == null)
                    {
                        DisplayValue = string.Empty;
                        return;
                    }

                    var scaledFormatString = GetFormatSpecifier();
                    // The text change runs under IsUpdatingServerValue, as in a server update.
                    IsUpdatingServerValue = true;
                    DisplayValue = Formatter.Printf(scaledFormatString, scaledValue, CurrentCulture);
                    IsUpdatingServerValue = false;
                }
            }
        }

        private void UpdateTimeValueFormatStrings()
        {
            // Scaled time values are shown through GetFormatSpecifier, so the CLR patterns are
            // cleared.
            if (UidParameter.TimeScaleSpecified)
            {
                _formatString = string.Empty;
                _editModeFormatString = string.Empty;
            }
            else
            {
                PrepareClrDateTimeFormatString(UidParameter.TimeFormat);
            }

            OnPropertyChanged("FormatString");
            OnPropertyChanged("EditFormat");
            OnPropertyChanged("DisplayFormat");
        }

        /// <summary>
        /// Called with the parameter's TimeFormat. If it holds none of the known EDD specifiers, or
        /// either converted pattern fails IsFormatStringValid, the defaults are used.
        /// </summary>
        private void PrepareClrDateTimeFormatString(string eddTimeFormatString)
        {
            if (string.IsNullOrEmpty(UidParameter.TimeFormat) ||
                !TimeFormatSpecifiers.Keys.Any(eddTimeFormatString.Contains))
            {
                _formatString = _defaultTimeFormat;
                _editModeFormatString = _editModedefaultTimeFormat;
                return;
            }

            var clrTimeFormatString = UidParameter.TimeFormat;
            var clrEditFormatString = UidParameter.TimeFormat;

            // replace EDD's time format specifier with CLR time specifier for display
            foreach (var specifier in DateTimeOrTimestampParameterViewModelBase.TimeFormatSpecifiers)
            {
                // Keys are replaced one after another in the map's enumeration order, so text
                // produced by one replacement can be matched by a later key.
                clrTimeFormatString = clrTimeFormatString.Replace(specifier.Key, specifier.Value);
            }

            // replace EDD's time format specifier with CLR time specifier for edit
            foreach (var specifier in DateTimeOrTimestampParameterViewModelBase.EditTimeFormatSpecifiers)
            {
                clrEditFormatString = clrEditFormatString.Replace(specifier.Key, specifier.Value);
            }

            if (string.IsNullOrEmpty(clrTimeFormatString) || !IsFormatStringValid(clrTimeFormatString) ||
                !IsFormatStringValid(clrEditFormatString))
            {
                _formatString = _defaultTimeFormat;
                _editModeFormatString = _editModedefaultTimeFormat;
                return;
            }

            _formatString = clrTimeFormatString;
            _editModeFormatString = clrEditFormatString;
        }

        /// <summary>
        /// Round-trips a span of one day, hour, minute, second and millisecond through TimeSpan's
        /// default text and parser, and sets the flag for each part that comes back as 1; any part
        /// that does not stays unflagged, and an exception is traced.
        /// </summary>
        private void SetTimeSpanParts(string formatString)
        {
            try
            {
                var testValue = new TimeSpan(1, 1, 1, 1, 1);
                TimeSpan.TryParse(testValue.ToString(), out var parts);

                if (parts.Days == 1)
                {
                    _timeSpanParts = _timeSpanParts | TimeSpanPart.Days;
                }

                if (parts.Hours == 1)
                {
                    _timeSpanParts = _timeSpanParts | TimeSpanPart.Hours;
                }

                if (parts.Minutes == 1)
                {
                    _timeSpanParts = _timeSpanParts | TimeSpanPart.Minutes;
                }

                if (parts.Seconds == 1)
                {
                    _timeSpanParts = _timeSpanParts | TimeSpanPart.Seconds;
                }

                if (parts.Milliseconds == 1)
                {
                    _timeSpanParts = _timeSpanParts | TimeSpanPart.Milliseconds;
                }
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Warning, "Invalid time format string.Message :" + ex.Message);
            }
        }

        /// <summary>
        /// Builds the result from days down to milliseconds, taking flagged parts from the input
        /// and the rest from the server value; with no server value the input is returned as is.
        /// Ticks below a millisecond are dropped: with seconds and milliseconds flagged, input
        /// 0:0:1.0000005 becomes exactly one second.
        /// </summary>
        private TimeSpan? GetFormattedTimeSpan(TimeSpan? serverTimeSpan, TimeSpan? modifiedTimeSpan)
        {
            if(serverTimeSpan == null)
            {
                return modifiedTimeSpan;
            }

            if(modifiedTimeSpan == null)
            {
                return null;
            }

            var days = (_timeSpanParts.HasFlag(TimeSpanPart.Days)) ? modifiedTimeSpan.Value.Days : serverTimeSpan.Value.Days;
            var hours = (_timeSpanParts.HasFlag(TimeSpanPart.Hours)) ? modifiedTimeSpan.Value.Hours : serverTimeSpan.Value.Hours;
            var minutes = (_timeSpanParts.HasFlag(TimeSpanPart.Minutes)) ? modifiedTimeSpan.Value.Minutes : serverTimeSpan.Value.Minutes;
            var seconds = (_timeSpanParts.HasFlag(TimeSpanPart.Seconds)) ? modifiedTimeSpan.Value.Seconds : serverTimeSpan.Value.Seconds;
            var milliSeconds = (_timeSpanParts.HasFlag(TimeSpanPart.Milliseconds)) ? modifiedTimeSpan.Value.Milliseconds : serverTimeSpan.Value.Milliseconds;

            return new TimeSpan(days, hours, minutes, seconds, milliSeconds);
        }

        /// <summary>
        /// Hands the edit-mode pattern, the culture, the time parts read from that pattern and the
        /// stored value as a DateTime of the same ticks to DateTimeParameterViewModel's shared
        /// parser.
        /// </summary>
        private bool ParseDateTime(string text, out DateTime? formattedDateTime)
        {
            DateTime? originalDateTime = _currentValue == null ? (DateTime?)null : 
                new DateTime(_currentValue.Value.Ticks);
            var info = DateTimeParameterViewModel.GetTimeParts(_editModeFormatString, CurrentCulture);
            return DateTimeParameterViewModel.ParseDateTime(text, _editModeFormatString, originalDateTime, info, 
                CurrentCulture, out formattedDateTime);
        }
    }
}
