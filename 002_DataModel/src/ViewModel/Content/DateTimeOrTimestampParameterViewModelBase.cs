/*
 * Shared base for the date and time parameter view models. It holds the displayed text, picks
 * format specifiers, converts between TimeSpan values and numbers in the parameter's time scale,
 * and turns parse results into status codes. A subclass supplies ParseValue and FormatString.
 * UpdateChangeStateAndStatusInfo runs ParseValue on the current text and, for user edits, maps its
 * two out flags to TypeMismatch, to OutOfRange with a range list from BuildRangesText, or to Ok.
 * Scaled time values go through GetScaledTimeValue when displayed and GetTimeSpanValue when typed
 * in.
 */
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
using FormatTypeCode = System.TypeCode;
using TimeScaleT = Fdi.Ui.DataModel.TimeScaleT;

namespace Fdi.Ui.ViewModel.Content
{
    using StatusCode = uFDI.Infrastructure.DeviceAccess.StatusCode;
    /// <summary>
    /// Base implementation of DateTime and TimeStamp.
    /// </summary>
    internal abstract class DateTimeOrTimestampParameterViewModelBase : ParameterViewModelBase, IDateTimeOrTimestampParameterViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeOrTimestampParameterViewModelBase"/> class.
        /// </summary>
        /// <param name="uidParameter">Parameter object.</param>
        /// <param name="deviceContext">Device context.</param>
        /// <param name="parentLayoutViewModel">Parent layout view modelbase.</param>
        /// <param name="rendererState">The UI renderer state.</param>
        /// <param name="isParameterInputRequest">True if it is parameter input request.</param>
        internal DateTimeOrTimestampParameterViewModelBase(ParameterT uidParameter, DeviceContext deviceContext, LayoutViewModelBase parentLayoutViewModel, IUidRendererState rendererState, bool isParameterInputRequest)
            : base(uidParameter, deviceContext, parentLayoutViewModel, rendererState, isParameterInputRequest)
        {
            // The localized ranges text is read once here. UpdateChangeStateAndStatusInfo later
            // uses it as a composite format string whose {0} receives the list built by
            // BuildRangesText.
            this._rendererState = rendererState;
            this._validRangesText = GetLocalizedString(ResourceKey.ValidRangesTextKey);
        }
        #endregion

        #region Protected Members

        /// <summary>
        /// Time format specifier with respect to template type time_value.
        /// </summary>
        protected static readonly Dictionary<string, string> TimeFormatSpecifiers = new Dictionary<string, string>
        {
            { "%M", "mm" },
            { "%S", "ss" },
            { "%I", "hh" },
            { "%X", "hh\\:mm\\:ss" },
            { "%T", "HH\\:mm\\:ss" },
            { "%R", "HH\\:mm" },
            { "%H", "HH" },
            { "%p", "tt" }
        };

        /// <summary>
        /// Edit-mode counterpart of TimeFormatSpecifiers. Each token maps to unpadded
        /// single-character custom specifiers such as %m or %h, so exact parsing accepts one or two
        /// digit fields, for example "7" or "07" minutes. The %h output is also what ParseDateTime
        /// looks for to detect 12-hour input.
        /// </summary>
        protected static readonly Dictionary<string, string> EditTimeFormatSpecifiers = new Dictionary<string, string>
        {
            { "%M", "%m"},
            { "%S", "%s"},
            { "%I", "%h"},
            { "%X", "%h\\:%m\\:%s"},
            { "%T", "%H\\:%m\\:%s"},
            { "%R", "%H\\:%m"},
            { "%H", "%H"},
            { "%p", "tt"}
        };

        /// <summary>
        /// Date format specifier with respect to template type date.
        /// </summary>
        protected static readonly Dictionary<string, string> DateFormatSpecifiers = new Dictionary<string, string>
        {
            { "%a", "ddd" },
            { "%A", "dddd" },
            { "%b", "MMM" },
            { "%B", "MMMM" },
            { "%c", "" },
            { "%d", "dd" },
            { "%D", "MM/dd/y" },
            { "%e", "%d" },
            { "%F", "yy-MM-dd" },
            { "%g", "yy" },
            { "%G", "yyyy" },
            { "%h", "MMM" },
            { "%m", "MM" },
            { "%x", "" },
            { "%y", "%y" },
            { "%Y", "yy" }
        };

        #endregion

        #region Internal Methods

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets DisplayValue.
        /// </summary>
        public string DisplayValue
        {
            get
            {
                // HideValue only masks the read and the stored text is kept.
                // OnDisplayOptionsChanged raises DisplayValue so bindings re-read it when the flag
                // changes.
                if (DisplayOptions.HasFlag(DisplayOptions.HideValue))
                {
                    return string.Empty;
                }

                return this._displayValue;
            }

            set
            {
                this._displayValue = value;
                OnPropertyChanged("DisplayValue");
            }
        }

        /// <summary>
        /// Gets EditFormat.
        /// </summary>
        public string EditFormat
        {
            get
            {
                // Only a scaled time value (TimeValue template with a time scale) exposes the
                // parameter's edit format. Every other case yields empty, which GetFormatSpecifier
                // treats as a fallback signal.
                if (UidParameter != null &&
                    UiTemplateType == UiTemplateType.TimeValue &&
                    UidParameter.TimeScaleSpecified &&
                    !string.IsNullOrEmpty(UidParameter.EditFormat))
                {
                    return UidParameter.EditFormat;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets DisplayFormat.
        /// </summary>
        public string DisplayFormat
        {
            get
            {
                // Same gate as EditFormat; an empty result lets GetFormatSpecifier fall back to
                // the default numeric format.
                if (UidParameter != null &&
                    UiTemplateType == UiTemplateType.TimeValue &&
                    UidParameter.TimeScaleSpecified &&
                    !string.IsNullOrEmpty(UidParameter.DisplayFormat))
                {
                    return UidParameter.DisplayFormat;
                }

                return string.Empty;
            }
        }

        #endregion

        #region Public Overridden Methods
        #endregion

        #region Protected Overridden Properties

        #endregion

        #region Public Methods

        /// <summary>
        /// Update change state and status
        /// after a user modification.
        /// </summary>
        /// <param name="text">The text.</param>
        public void UpdateChangeStateAndStatusInfoAfterModification(string text)
        {
            // Passing true is what allows the parse result to change StatusCode. Refreshes from
            // Update call the protected overload with their own flag instead.
            UpdateChangeStateAndStatusInfo(text, true);
        }
        #endregion

        #region Protected Overridden Methods

        /// <summary>
        /// Called when [display options changed].
        /// </summary>
        protected override void OnDisplayOptionsChanged()
        {
            base.OnDisplayOptionsChanged();

            // Raised after the base handling so listeners see the new DisplayOptions when they
            // re-read the getter.
            OnPropertyChanged("DisplayValue");
        }

        /// <summary>
        /// Validates text through the subclass's ParseValue and, only for user modifications, maps
        /// the outcome to a status. A type mismatch outranks out-of-range, which matters because
        /// ParseValue can return with both flags set. StatusInfo is written only on the
        /// out-of-range branch; the other branches change only StatusCode. Null or empty text
        /// counts as a type mismatch without calling ParseValue.
        /// </summary>
        protected void UpdateChangeStateAndStatusInfo(string text, bool isUserModification)
        {
            bool isTypeMismatch, isOutOfRange;

            if (string.IsNullOrEmpty(text))
            {
                isTypeMismatch = true;
                isOutOfRange = false;
            }
            else
            {
                // This runs for non-user calls too, because the subclass's ParseValue also stores
                // an accepted value.
                ParseValue(text, out isTypeMismatch, out isOutOfRange);
            }

            // update the change state, if the parse value failed due to a user modification.
            if (isUserModification)
            {
                if (isTypeMismatch)
                {
                    StatusCode = StatusCode.UiItem_TypeMismatch;
                }
                else if (isOutOfRange)
                {
                    string validRangesText = BuildRangesText();
                    StatusCode = StatusCode.UiItem_OutOfRange;
                    // Example: on a MINUTES parameter with one range worth 90 to 180 seconds, the
                    // second line is the localized template with {0} replaced by "[1.5-3]".
                    StatusInfo = StatusInfoFromStatusCode(StatusCode) + Environment.NewLine + string.Format(this._validRangesText, validRangesText);
                }
                else
                {
                    StatusCode = StatusCode.Ok;
                }
            }
        }

        /// <summary>
        /// When focused and editable, the choice is EditFormat, else DisplayFormat, else the
        /// default Double edit format. Otherwise it is DisplayFormat, else the default. Both
        /// formats are empty unless the parameter is a scaled time value, so every other parameter
        /// gets the default. Because the result depends on IsFocused, the text has to be reprinted
        /// when focus changes, as the subclass's OnFocusChanged does.
        /// </summary>
        protected string GetFormatSpecifier()
        {
            string formatSpecifier;
            if (IsFocused && !IsReadOnly)
            {
                formatSpecifier = string.IsNullOrEmpty(EditFormat) ?
                    (string.IsNullOrEmpty(DisplayFormat) ?
                        Formatter.GetDefaultEditFormat(FormatTypeCode.Double) : DisplayFormat) : EditFormat;
            }
            else
            {
                formatSpecifier = string.IsNullOrEmpty(DisplayFormat) ?
                    Formatter.GetDefaultEditFormat(FormatTypeCode.Double) : DisplayFormat;
            }

            return formatSpecifier;
        }

        /// <summary>
        /// Expresses a duration as a number in the parameter's TimeScale; for example, 90 seconds
        /// gives 1.5 for MINUTES. Any other scale is traced and yields null. An exception, such as
        /// a missing UidParameter, also yields null, which callers treat as nothing to show.
        /// </summary>
        protected double? GetScaledTimeValue(TimeSpan timeSpan)
        {
            try
            {
                var timeScale = UidParameter.TimeScale;

                switch (timeScale)
                {
                    case TimeScaleT.HOURS:
                        return timeSpan.TotalHours;
                    case TimeScaleT.MINUTES:
                        return timeSpan.TotalMinutes;
                    case TimeScaleT.SECONDS:
                        return timeSpan.TotalSeconds;
                    default:
                        Trace(TraceEventTypes.Warning, "Unsupported TIME_SCALE type: " + UidParameter.TimeScale, new object[0]);
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Inverse of GetScaledTimeValue: the number is turned into milliseconds by FromHours,
        /// FromMinutes or FromSeconds and then Interval. Null means an unsupported scale, a value
        /// Interval rejects, or an exception.
        /// </summary>
        protected TimeSpan? GetTimeSpanValue(double scaledTimeValue)
        {
            try
            {
                var timeScale = UidParameter.TimeScale;
                switch (timeScale)
                {
                    case TimeScaleT.HOURS:
                        return FromHours(scaledTimeValue);
                    case TimeScaleT.MINUTES:
                        return FromMinutes(scaledTimeValue);
                    case TimeScaleT.SECONDS:
                        return FromSeconds(scaledTimeValue);
                    default:
                        Trace(TraceEventTypes.Warning, "unsupported TIME_SCALE type: " + UidParameter.TimeScale, new object[0]);
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Round-trip check: a reference date is formatted with the candidate string and parsed
        /// back with ParseExact, and any exception means the string is unusable. Year
        /// TwoDigitYearMax - 99 is the first year of the culture's two-digit window, so a "yy"
        /// field parses back to the same year. Only parseability is tested, not whether the parsed
        /// value equals the reference.
        /// </summary>
        protected bool IsFormatStringValid(string formatString)
        {
            try
            {
                var startDate = CurrentCulture.Calendar.TwoDigitYearMax - 99;
                var dateTime = new DateTime(startDate, 2, 2, 2, 2, 2, 2);
                DateTime.ParseExact(
                    dateTime.ToString(formatString, CurrentCulture), formatString, CurrentCulture);
                return true;
            }
            catch (Exception ex)
            {
                Trace(TraceEventTypes.Error, "Invalid TIME_VALUE format string received. Choosing default formatstrirng. Message :" + ex.Message);
                return false;
            }
        }

        private readonly IUidRendererState _rendererState;
        private readonly string _validRangesText;
        private string _displayValue;

        /// <summary>
        /// Appends "[min-max], " for each range and then trims the trailing separator, so two
        /// ranges give "[1-2], [5-8]". A side that cannot be converted prints as empty, as in
        /// "[1-]". A range with neither side is skipped, and an exception inside one range drops
        /// only that range. With no ranges the result is an empty string.
        /// </summary>
        private string BuildRangesText()
        {
            var validRangesText = string.Empty;
            if (UidParameter.RangeList != null && UidParameter.RangeList.Range != null && UidParameter.RangeList.Range.Any())
            {
                foreach (var range in UidParameter.RangeList.Range)
                {
                    try
                    {
                        object minValue = null;
                        object maxValue = null;

                        if (range != null && range.MinimumValue != null)
                        {
                            minValue = GetFormattedRangeValue(range.MinimumValue);
                        }

                        if (range != null && range.MaximumValue != null)
                        {
                            maxValue = GetFormattedRangeValue(range.MaximumValue);
                        }

                        if (minValue == null && maxValue == null)
                        {
                            continue;
                        }

                        validRangesText += string.Format("[{0}-{1}], ", minValue, maxValue);
                    }
                    catch(Exception )
                    {
                        // leave it.
                    }
                }
            }

            // TrimEnd strips every trailing comma and space, which removes the last ", "
            // separator.
            validRangesText = validRangesText.TrimEnd(',', ' ');

            return validRangesText;
        }

        /// <summary>
        /// Parses the variant's XML text according to its element name and converts it only when
        /// the parameter has a time scale. A DateTime is read as a duration equal to its Ticks, the
        /// same way ValueUpdatedByServer reads stored values. Anything else, or a parameter without
        /// a time scale, returns null.
        /// </summary>
        private object GetFormattedRangeValue(VariantT variant)
        {
            object dateTime;

            if (Formatter.TryParseXmlStringToValue(Convert.ToString(variant.Item, CultureInfo.InvariantCulture), variant.ItemElementName, out dateTime)
                        && UidParameter.TimeScaleSpecified)
            {
                TimeSpan? timeSpan = dateTime as TimeSpan?;

                if (timeSpan == null)
                {
                    var date = dateTime as DateTime?;
                    if (date != null)
                    {
                        var dateTimeValue = date.Value;
                        timeSpan = new TimeSpan(dateTimeValue.Ticks);
                    }
                }
                    
                if (timeSpan != null)
                {
                    // Convert to the parameter's time scale.
                    return GetScaledTimeValue(timeSpan.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpan"/> structure to a specified
        /// number of seconds.
        /// </summary>
        /// <param name="seconds">The seconds.</param>
        /// <returns>
        /// The time span.
        /// </returns>
        private static TimeSpan? FromSeconds(double seconds)
        {
            return Interval(seconds, 1000);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpan"/> structure to a specified
        /// number of minutes.
        /// </summary>
        /// <param name="minutes">The minutes.</param>
        /// <returns>
        /// The time span.
        /// </returns>
        private static TimeSpan? FromMinutes(double minutes)
        {
            return Interval(minutes, 60 * 1000);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpan"/> structure to a specified
        /// number of hours.
        /// </summary>
        /// <param name="hours">The hours.</param>
        /// <returns>
        /// The time span.
        /// </returns>
        private static TimeSpan? FromHours(double hours)
        {
            return Interval(hours, 60 * 60 * 1000);
        }

        /// <summary>
        /// Converts a value to a TimeSpan, where scale is milliseconds per unit. Example:
        /// FromMinutes(1.5) gives 1.5 * 60000 = 90000 ms, rounded to 4 decimals, times 10000 ticks
        /// per millisecond = 900000000 ticks, which is 90 seconds. Results above
        /// EddMaxTimeValueInMilliSeconds, or beyond ±922337203685477 ms, return null.
        /// </summary>
        private static TimeSpan? Interval(double value, int scale)
        {
            var result = value * scale;
            // This bound keeps round * TicksPerMillisecond within long range for the cast at the
            // end.
            if (result > 922337203685477d || result < -922337203685477d)
            {
                return null;
            }

            // Adding epsilon for precision loss
            if (Math.Abs(Math.Abs(result) - EddMaxTimeValueInMilliSeconds) < Epsilon)
            {
                // Within Epsilon of the maximum, the value is nudged toward zero. For example,
                // 134217727.96875 becomes 134217727.96874, rounds to 134217727.9687 and passes the
                // cap check; values further from the maximum are unchanged.
                result += result < 0 ? Epsilon : -Epsilon;
            }

            // Four decimals of a millisecond is one tick, so rounding here removes floating-point
            // noise before the conversion to whole ticks.
            var round = Math.Round(result, 4);

            if (round > EddMaxTimeValueInMilliSeconds)
            {
                return null;
            }

            return new TimeSpan((long)(round * TimeSpan.TicksPerMillisecond));
        }

        private const double Epsilon = 0.00001;
        private const double EddMaxTimeValueInMilliSeconds = 134217727.96875;
        /// <summary>
        /// Subclass-provided .NET format string for the unscaled display text.
        /// </summary>
        public abstract string FormatString { get; }
        /// <summary>
        /// Contract used by UpdateChangeStateAndStatusInfo: return the parsed value or null and
        /// report the outcome through the two flags, where a set isTypeMismatch takes precedence
        /// over isOutOfRange.
        /// </summary>
        public abstract object ParseValue(string text, out bool isTypeMismatch, out bool isOutOfRange);
        #endregion
    }
}
