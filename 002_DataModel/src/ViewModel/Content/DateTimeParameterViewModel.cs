/*
 * View model for date, date-time, timestamp and time-value parameters; it stores the last value as
 * a DateTime and shows it as text. The constructor and Update pick display and edit format strings
 * from the culture or from the parameter's time format, then work out which date and time fields
 * that format shows. Server values arrive in ValueUpdatedByServer and become DisplayValue. User
 * text goes through ParseValue, which either reads a number in the parameter's time scale or
 * parses exact text and merges the shown fields into the previous value through
 * GetFormattedDateTime. An accepted parse replaces _currentValue, which later refreshes and focus
 * changes reformat.
 */
using System;
using System.Globalization;
using System.Linq;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.ViewModel.Layout;
using uFDI.Infrastructure.DeviceAccess;
using uFDI.Infrastructure.Frame;
using FormatTypeCode = System.TypeCode;

namespace Fdi.Ui.ViewModel.Content
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// ViewModel for OD_DATE_TIME,OD_TIME_VALUE and OD_TIME
    /// </summary>
    internal sealed class DateTimeParameterViewModel : DateTimeOrTimestampParameterViewModelBase
    {
        #region Private Members

        /// <summary>
        ///  The earliest possible value for OD_TIME_VALUE.
        /// </summary>
        private static readonly DateTime EddTimeValue8Min = new DateTime(1972, 1, 1);

        /// <summary>
        /// The earliest possible value for OD_TIME.
        /// </summary>
        private static readonly DateTime EddTimeMin = new DateTime(1984, 1, 1);

        /// <summary>
        /// The earliest possible value for OD_DATE_TIME.
        /// </summary>
        private static readonly DateTime EddDateTimeMin = new DateTime(1900, 1, 1);

        /// <summary>
        /// The latest possible value for OD_TIME.
        /// </summary>
        private static readonly DateTime EddTimeMax = new DateTime(2163, 06, 06, 23, 59, 59, 999);

        /// <summary>
        /// The latest possible value for OD_DATE_TIME.
        /// </summary>
        private static readonly DateTime EddDateTimeMax = new DateTime(2155, 12, 31, 23, 59, 59, 999);

        /// <summary>
        /// Display format. It is empty for scaled time values, which are printed as numbers
        /// instead.
        /// </summary>
        private string _formatString;
        /// <summary>
        /// Fields that _formatString shows, computed by GetTimeParts. During parsing, fields not
        /// shown keep the previous value.
        /// </summary>
        private DateTimePart _dateTimeParts = default(DateTimePart);
        /// <summary>
        /// Last value from the server or from the last accepted parse. It is the reference for
        /// merging partial input and for reformatting.
        /// </summary>
        private DateTime? _currentValue;

        /// <summary>
        /// Format used to parse user input. It differs from _formatString only for unscaled time
        /// values built from a time format, where it uses unpadded specifiers.
        /// </summary>
        private string _editModeFormatString;
        #endregion
        #region Constructor
        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="uidParameter">The OD Parameter</param>
        /// <param name="deviceContext">The Device Context</param>
        /// <param name="parentLayoutViewModel">The Parent Layout view Model</param>
        /// <param name="rendererState">The UI Renderer State</param>
        /// <param name="isParameterInputRequest">True if this is a parameter input ui request; False otherwise.</param>
        internal DateTimeParameterViewModel(ParameterT uidParameter, DeviceContext deviceContext, LayoutViewModelBase parentLayoutViewModel, IUidRendererState rendererState, bool isParameterInputRequest)
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
            // A doomed instance skips format setup entirely, so both format strings stay null.
            if (IsDoomed)
            {
                return;
            }

            switch (UiTemplateType)
            {
                case UiTemplateType.Date:
                    _formatString = _editModeFormatString = CurrentCulture.DateTimeFormat.ShortDatePattern;
                    break;
                case UiTemplateType.DateTime:
                case UiTemplateType.TimeStamp:
                    _formatString = _editModeFormatString = CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CurrentCulture.DateTimeFormat.ShortTimePattern;
                    break;
                case UiTemplateType.TimeValue:
                    UpdateTimeValueFormatStrings();
                    break;
                default:
                    _formatString = _editModeFormatString = CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CurrentCulture.DateTimeFormat.ShortTimePattern;
                    break;
            }

            // Scaled time values get empty formats and keep zero DateTimePart flags; their parsing
            // path never reads those flags.
            if (!string.IsNullOrEmpty(_formatString))
            {
                SetDateTimeParts(_formatString);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Refreshes after a layout update. Time-value formats are rebuilt from the updated
        /// parameter, then the stored value is reformatted and the displayed text is validated
        /// again.
        /// </summary>
        internal override void Update(object updatedLayout)
        {
            base.Update(updatedLayout);
            if (IsDoomed)
            {
                return;
            }

            if (UiTemplateType == UiTemplateType.TimeValue)
            {
                UpdateTimeValueFormatStrings();

                if (!string.IsNullOrEmpty(_formatString))
                {
                    SetDateTimeParts(_formatString);
                }
            }

            // ValueUpdatedByServer catches its own exceptions, so the flag is always reset after
            // it.
            IsUpdatingServerValue = true;

            ValueUpdatedByServer(_currentValue);

            IsUpdatingServerValue = false;

            // Status is rewritten only while a modification is in progress, meaning the state is
            // not NotModified, ModificationFailed or CompletingModification. With HideValue set,
            // DisplayValue reads empty and so counts as a type mismatch.
            var isSetForUpdating = ModificationState != ModificationState.NotModified &&
                                   ModificationState != ModificationState.ModificationFailed &&
                                   ModificationState != ModificationState.CompletingModification;

            UpdateChangeStateAndStatusInfo(DisplayValue, isSetForUpdating);
        }

        #endregion

        #region Public Overridden Properties

        /// <summary>
        /// Gets the format string.
        /// </summary>
        /// <value>
        /// The format string.
        /// </value>
        public override string FormatString
        {
            get
            {
                return _formatString;
            }
        }
        #endregion

        #region Protected Overridden Methods

        /// <summary>
        /// Accepts only DateTime values. For a scaled time value the ticks are read as a duration
        /// and printed as a number with GetFormatSpecifier; 90 seconds' worth of ticks on a MINUTES
        /// parameter prints 1.5. Other values are formatted with _formatString. A non-DateTime or
        /// null clears the text unless a modification is pending, so typed text survives. A
        /// formatting exception clears the text and is traced.
        /// </summary>
        protected override void ValueUpdatedByServer(object serverValue)
        {
            try
            {
                var updatedDateTime = serverValue as DateTime?;
                if (updatedDateTime != null)
                {
                    // The value is stored before formatting, so later parses and focus changes
                    // work from it even if formatting fails.
                    _currentValue = updatedDateTime;
                    if (UiTemplateType == UiTemplateType.TimeValue &&
                        UidParameter.TimeScaleSpecified)
                    {
                        var updatedTimeSpan = new TimeSpan(updatedDateTime.Value.Ticks);
                        var scaledValue = GetScaledTimeValue(updatedTimeSpan);

                        if (scaledValue == null)
                        {
                            DisplayValue = string.Empty;
                            return;
                        }

                        // Format value is always display format,
                        //  implying modification will still happen with server treating user input as display values.
                        string formatString = GetFormatSpecifier();
                        DisplayValue = Formatter.Printf(formatString, scaledValue, CurrentCulture);
                    }
                    else
                    {
                        DisplayValue = updatedDateTime.Value.ToString(_formatString, CurrentCulture);
                    }
                }
                else
                {
                    if (ModificationState != ModificationState.ModificationPending)
                    {
                        DisplayValue = string.Empty;
                        if (serverValue != null)
                        {
                            Trace(TraceEventTypes.Error, "Expected value of type DateTime. Recieved value of type " + serverValue.GetType().FullName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DisplayValue = string.Empty;
                Trace(TraceEventTypes.Error, "Failed to format datetime to string. Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the parsed DateTime or null. For scaled time values the text is scanned as a
        /// Double with the current specifier, and a null, negative or unconvertible number is a
        /// type mismatch. For other types, ParseDateTime with the edit format merges the typed
        /// fields into _currentValue. The result must then pass IsDateTimeValid. Only after that is
        /// _currentValue replaced and the ranges checked, so a rejected input keeps the previous
        /// value.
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
                // Starts as out of range. The early returns in the scaled branch leave it set, but
                // their isTypeMismatch takes precedence in UpdateChangeStateAndStatusInfo.
                isOutOfRange = true;

                DateTime? formattedDateTime;
                if (UiTemplateType == UiTemplateType.TimeValue &&
                    UidParameter.TimeScaleSpecified)
                {
                    var timeScaleValue = Formatter.Scanf(GetFormatSpecifier(), FormatTypeCode.Double, text, CurrentCulture) as double?;

                    if (timeScaleValue == null)
                    {
                        isTypeMismatch = true;
                        return null;
                    }

                    if (timeScaleValue.Value < 0)
                    {
                        isTypeMismatch = true;
                        return null;
                    }

                    var timeSpan = GetTimeSpanValue(timeScaleValue.Value);

                    if (timeSpan == null)
                    {
                        isTypeMismatch = true;
                        return null;
                    }

                    // The duration is stored as a DateTime whose Ticks equal it, the form
                    // ValueUpdatedByServer reads back. For example, 1.5 on MINUTES gives 900000000
                    // ticks.
                    formattedDateTime = new DateTime(timeSpan.Value.Ticks);
                }
                else if (!ParseDateTime(text, _editModeFormatString, _currentValue, _dateTimeParts, CurrentCulture, out formattedDateTime))
                {
                    isTypeMismatch = true;
                    isOutOfRange = false;
                    return null;
                }

                if (formattedDateTime != null && !IsDateTimeValid(formattedDateTime.Value))
                {
                    isTypeMismatch = true;
                    isOutOfRange = false;
                    return null;
                }

                _currentValue = formattedDateTime;
                // CheckRanges receives the stored DateTime, not the scaled number the user typed.
                isOutOfRange = !DataValidator.CheckRanges(_currentValue, UidParameter.RangeList);
                return _currentValue;
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Error, "Failed to process datetime input. Exception:" + ex.Message);
                isOutOfRange = false;
                isTypeMismatch = true;
                return null;
            }
        }

        /// <summary>
        /// Each template has its own window from the Edd* constants. An unscaled time value only
        /// needs to be on or after EddTimeValue8Min, and a scaled one always passes. Any other
        /// template, TimeStamp included, fails here and is reported as a type mismatch.
        /// </summary>
        private bool IsDateTimeValid(DateTime dateTime)
        {
            switch (UiTemplateType)
            {
                case UiTemplateType.Date:
                case UiTemplateType.DateTime:
                    return dateTime >= EddDateTimeMin && dateTime <= EddDateTimeMax;
                case UiTemplateType.Time:
                    return dateTime >= EddTimeMin && dateTime <= EddTimeMax;
                case UiTemplateType.TimeValue:
                    return UidParameter.TimeScaleSpecified || dateTime >= EddTimeValue8Min;
                default:
                    return false;
            }
        }

        /// <summary>
        /// GetFormatSpecifier switches between the edit and display formats with focus, so a scaled
        /// time value is reprinted on every focus change. Nothing happens without a stored value or
        /// while the data item is missing or not initialized, and other template types keep their
        /// text.
        /// </summary>
        protected override void OnFocusChanged()
        {
            if (_currentValue == null)
            {
                return;
            }

            if (DataItem == null || DataItem.StatusCode == StatusCode.UiItem_NotInitialized)
            {
                return;
            }

            if (UiTemplateType == UiTemplateType.TimeValue && UidParameter.TimeScaleSpecified)
            {
                var updatedTimeSpan = new TimeSpan(_currentValue.Value.Ticks);
                var scaledValue = GetScaledTimeValue(updatedTimeSpan);

                if (scaledValue == null)
                {
                    DisplayValue = string.Empty;
                    return;
                }

                string formatString = GetFormatSpecifier();

                // The assignment happens with IsUpdatingServerValue set, the same way Update does
                // it.
                IsUpdatingServerValue = true;
                DisplayValue = Formatter.Printf(formatString, scaledValue, CurrentCulture);
                IsUpdatingServerValue = false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Scaled time values get empty format strings and leave EditFormat and DisplayFormat to
        /// drive numeric printing; unscaled ones translate TimeFormat. All three properties are
        /// raised because each depends on the parameter state these strings come from.
        /// </summary>
        private void UpdateTimeValueFormatStrings()
        {
            if (!UidParameter.TimeScaleSpecified)
            {
                PrepareClrDateTimeFormatString(UidParameter.TimeFormat);
            }
            else
            {
                _formatString = string.Empty;
                _editModeFormatString = string.Empty;
            }

            OnPropertyChanged("FormatString");      // Text binding to ValidationFormat is not present. Hence need to prompt explicitly.
            OnPropertyChanged("EditFormat");
            OnPropertyChanged("DisplayFormat");
        }

        /// <summary>
        /// Translates a format made of %-tokens into .NET custom strings, one for display and one
        /// for editing. Empty input, or input with no known token, falls back to the culture's
        /// short date plus long time pattern. Date tokens are replaced first in both strings, with
        /// %c and %x taken from the culture. Time tokens come afterwards, so edit outputs such as
        /// %m and %h are not later turned into month tokens. Example: "%R" gives display "HH\:mm"
        /// and edit "%H\:%m". If either result fails IsFormatStringValid, both strings fall back to
        /// the default.
        /// </summary>
        private void PrepareClrDateTimeFormatString(string eddTimeFormatString)
        {
            // For compatibility with HCF devices.
            var defaultFormatString = CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CurrentCulture.DateTimeFormat.LongTimePattern;

            if (string.IsNullOrEmpty(eddTimeFormatString))
            {
                _editModeFormatString = _formatString = defaultFormatString;
                return;
            }

            if (!TimeFormatSpecifiers.Keys.Any(eddTimeFormatString.Contains) &&
                !DateFormatSpecifiers.Keys.Any(eddTimeFormatString.Contains))
            {
                _editModeFormatString = _formatString = defaultFormatString;
                return;
            }

            var formatString = UidParameter.TimeFormat;
            var editMode = UidParameter.TimeFormat;

            foreach (var spec in DateFormatSpecifiers)
            {
                var converted = spec.Value;

                if (spec.Key == "%c")
                {
                    converted = CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CurrentCulture.DateTimeFormat.LongTimePattern;
                }

                if (spec.Key == "%x")
                {
                    converted = CurrentCulture.DateTimeFormat.ShortDatePattern;
                }

                formatString = formatString.Replace(spec.Key, converted);
                editMode = editMode.Replace(spec.Key, converted);
            }

            foreach (var spec in TimeFormatSpecifiers)
            {
                formatString = formatString.Replace(spec.Key, spec.Value);
            }

            foreach (var spec in EditTimeFormatSpecifiers)
            {
                editMode = editMode.Replace(spec.Key, spec.Value);
            }

            // the first character of the datetime format string specifier is always the format specifier.
            // However the actual format string contains the time format seperators AS IS. Hence not truncating the format string.
            // Example : DateTime format string is "%Y-%m-%d %I:%M:%S". The format string that should be used is "yy-MM-dd hh:mm:ss"
            if (string.IsNullOrEmpty(formatString) || !IsFormatStringValid(formatString) || !IsFormatStringValid(editMode))
            {
                _editModeFormatString = _formatString = defaultFormatString;
                return;
            }

            _formatString = formatString;
            _editModeFormatString = editMode;
        }

        /// <summary>
        /// An exception while probing the format is traced and leaves the previous flags unchanged.
        /// </summary>
        private void SetDateTimeParts(string dateTimeFormatString)
        {
            try
            {
                _dateTimeParts = GetTimeParts(dateTimeFormatString, CurrentCulture);
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Error, "Invalid datetime format string.Message :" + ex.Message);
            }
        }

        /// <summary>
        /// Finds which fields a format shows. A reference date with year TwoDigitYearMax - 99 and
        /// every other field 2 is formatted and parsed back with NoCurrentDateDefault, so missing
        /// date fields come back as 1 and missing time fields as 0. Each field that returns its
        /// reference value gets a flag. Example: "MM/dd/yyyy" yields Year, Month and Day, and
        /// "HH:mm" yields Hour and Minute. If parsing fails, withDate stays default and no flag is
        /// set.
        /// </summary>
        internal static DateTimePart GetTimeParts(string dateTimeFormatString, CultureInfo cultureInfo)
        {
            var part = (DateTimePart)0;
            //This is only a work around found for HCF Device Vantage 990X_HART_DD_V03_U07_M01_R00
            //Dignostics OD_Date_Time parameter value is set to 2/2/2/2/2/2/2 for all the date-time. Hence these issues.
            //This issue cannot happen for valid date-time values. Actual is 01/01/1970
            var startDate = cultureInfo.Calendar.TwoDigitYearMax - 99;
            var workaround = new DateTime(startDate, 2, 2, 2, 2, 2, 2);

            DateTime withDate;
            DateTime.TryParseExact(
                workaround.ToString(dateTimeFormatString, cultureInfo), dateTimeFormatString, cultureInfo, DateTimeStyles.NoCurrentDateDefault, out withDate);
            if (withDate.Year == startDate)
            {
                part |= DateTimePart.Year;
            }
            if (withDate.Month == 2)
            {
                part |= DateTimePart.Month;
            }
            if (withDate.Day == 2)
            {
                part |= DateTimePart.Day;
            }
            if (withDate.Hour == 2)
            {
                part |= DateTimePart.Hour;
            }
            if (withDate.Minute == 2)
            {
                part |= DateTimePart.Minute;
            }
            if (withDate.Second == 2)
            {
                part |= DateTimePart.Second;
            }
            if (withDate.Millisecond == 2)
            {
                part |= DateTimePart.Millisecond;
            }

            return part;
        }

        /// <summary>
        /// Merges a parse result into the previous value: flagged fields come from modifiedDateTime
        /// and the rest from serverDateTime. With no previous value the parse result is returned as
        /// is, and with no parse result the method returns null. Example: previous value 15:30,
        /// flags Hour and Minute, a 12-hour format without tt, and input 03:45. Since 3 is below 12
        /// and the previous hour is 15, the result is 15:45 on the previous date.
        /// </summary>
        private static DateTime? GetFormattedDateTime(DateTime? serverDateTime, DateTime? modifiedDateTime, DateTimePart dateTimeParts, bool is12HrDisplay, bool hasAMPMDesignator)
        {
            if (serverDateTime == null)
            {
                return modifiedDateTime;
            }

            if (modifiedDateTime == null)
            {
                return null;
            }

            //Take component from modified value if part of format string.
            var year = (dateTimeParts & DateTimePart.Year) == DateTimePart.Year ? modifiedDateTime.Value.Year : serverDateTime.Value.Year;
            var month = (dateTimeParts & DateTimePart.Month) == DateTimePart.Month ? modifiedDateTime.Value.Month : serverDateTime.Value.Month;
            var day = (dateTimeParts & DateTimePart.Day) == DateTimePart.Day ? modifiedDateTime.Value.Day : serverDateTime.Value.Day;


            var hour = 0;
            if ((dateTimeParts & DateTimePart.Hour) == DateTimePart.Hour)
            {
                if (is12HrDisplay && !hasAMPMDesignator)
                {
                    //If hours was user modified, depending upon whether 
                    // AM/PM designator was part of format string add 12 hours or not.
                    //Uses AM/PM designator to find whether it is 12 or 24 based hour display.
                    var modifiedHour = modifiedDateTime.Value.Hour == 0 ? 12 : modifiedDateTime.Value.Hour;
                    // An hour of 0 is read as 12, so it never gets the 12-hour afternoon offset.
                    hour = modifiedHour < 12 && serverDateTime.Value.Hour >= 12 ? modifiedHour + 12 : modifiedHour;
                }
                else
                {
                    hour = modifiedDateTime.Value.Hour;
                }
            }
            else
            {
                hour = serverDateTime.Value.Hour;
            }

            var minute = (dateTimeParts & DateTimePart.Minute) == DateTimePart.Minute ? modifiedDateTime.Value.Minute : serverDateTime.Value.Minute;
            var seconds = (dateTimeParts & DateTimePart.Second) == DateTimePart.Second ? modifiedDateTime.Value.Second : serverDateTime.Value.Second;
            var mills = (dateTimeParts & DateTimePart.Millisecond) == DateTimePart.Millisecond ? modifiedDateTime.Value.Millisecond : serverDateTime.Value.Millisecond;

            // The DateTime constructor throws for a date that cannot exist, such as day 31 from
            // the previous value combined with a typed 30-day month. Inside ParseValue this is
            // caught and reported as a type mismatch.
            return new DateTime(year, month, day, hour, minute, seconds, mills);
        }

        /// <summary>
        /// Parses user text against an exact format and merges the typed fields into
        /// referenceDateTime through GetFormattedDateTime. 12-hour input is recognized by the %h
        /// specifier that EditTimeFormatSpecifiers produces, and tt marks an AM/PM designator.
        /// Returns false when the text does not match the format.
        /// </summary>
        internal static bool ParseDateTime(string text, string formatString, DateTime? referenceDateTime, DateTimePart dateTimePart, CultureInfo cultureInfo, out DateTime? formattedDateTime)
        {
            formattedDateTime = null;

            //Time parameters are not parsed with global formats
            //UID_FORMAT_STRING has hardcoded 'AM' and 'PM'. When kept "tt" instead, it failed to parse input for
             //second time. Hence implemented this work-around.
            if (formatString == "tt")
            {
                // Clip the date and month off to convert it back to time format.
                var inputTime = new DateTime(referenceDateTime != null ? referenceDateTime.Value.Ticks : 0);

                // A lone designator only shifts the hour by 12: from 14:30, AM gives 02:30 and PM
                // keeps 14:30. AM leaves an hour of exactly 12 unchanged, and any other text
                // fails.
                if (text == cultureInfo.DateTimeFormat.AMDesignator)
                {
                    if (inputTime.Hour > 12)
                    {
                        inputTime = inputTime.AddHours(-12);
                    }

                    formattedDateTime = inputTime;
                    return true;
                }
                else if (text == cultureInfo.DateTimeFormat.PMDesignator)
                {
                    if (inputTime.Hour < 12)
                    {
                        inputTime = inputTime.AddHours(12);
                    }

                    formattedDateTime = inputTime;
                    return true;
                }
                else
                {
                    return false;
                }
            }

            DateTime modifiedDateTime;

            // AllowWhiteSpaces tolerates extra white space. The parsed value holds only the typed
            // fields plus defaults, and GetFormattedDateTime replaces those defaults from the
            // reference value.
            if (DateTime.TryParseExact(text, formatString, cultureInfo, DateTimeStyles.AllowWhiteSpaces, out modifiedDateTime))
            {
                bool has12HrDisplay = formatString.Contains("%h");
                bool hasAMPMDesignator = formatString.Contains("tt");

                var variableFormattedDateTime = GetFormattedDateTime(referenceDateTime, modifiedDateTime, dateTimePart, has12HrDisplay, hasAMPMDesignator);
                if (variableFormattedDateTime != null)
                {
                    formattedDateTime = variableFormattedDateTime;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Bit flags built up by GetTimeParts. Each member is a distinct power of two, so fields
        /// can be combined with | and tested with &amp;.
        /// </summary>
        [Flags]
        internal enum DateTimePart
        {
            Year = 1,
            Month = 2,
            Day = 4,
            Hour = 8,
            Minute = 16,
            Second = 32,
            Millisecond = 64
        }
        #endregion
    }
}
