/*
 * Checks values against data-model constraints: the character sets of text input, inclusive
 * min/max ranges from a RangeListT, and the limits of 3-, 5-, 6- and 7-byte integers. CheckRanges
 * picks a typed RangeCheck overload from the boxed value's runtime type. Each overload reads the
 * range bounds through GetVariantValue, which reparses the VariantT with Formatter and narrows the
 * result with ConvertTo. Float and double bounds are compared with the tolerant Compare methods
 * instead of CompareTo. The class holds no mutable state.
 */
using System;
using System.Globalization;
using System.Linq;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.Common.Utilities
{
    static class DataValidator
    {
        const long Edd_Unsigned_MinValue = 0x00L;

        /// <summary>
        /// Signed n-byte limits are the two's-complement range -2^(8n-1) to 2^(8n-1)-1, and
        /// unsigned limits run from 0 to 2^(8n)-1; for 3 bytes that is -8388608 to 8388607 signed
        /// and 0 to 16777215 unsigned.
        /// </summary>
        const long Edd_Signed3byte_Minvalue = -8388608;
        const long Edd_Signed3byte_Maxvalue = 8388607;
        const long Edd_UnSigned3byte_Maxvalue = 16777215;

        const long Edd_Signed5byte_Minvalue = -549755813888;
        const long Edd_Signed5byte_Maxvalue = 549755813887;
        const long Edd_UnSigned5byte_Maxvalue = 1099511627775;

        const long Edd_Signed6byte_MinValue = -140737488355328;
        const long Edd_Signed6byte_Maxvalue = 140737488355327;
        const long Edd_UnSigned6byte_Maxvalue = 281474976710655;

        const long Edd_Signed7byte_Minvalue = -36028797018963968;
        const long Edd_Signed7byte_Maxvalue = 36028797018963967;
        const long Edd_UnSigned7byte_Maxvalue = 72057594037927935;

        /// <summary>
        /// Absolute tolerance used by both Compare overloads: 1.0 and 1.0 + 1e-13 compare as equal.
        /// It is not scaled by magnitude, so for large values it amounts to exact comparison.
        /// </summary>
        const double EPSILON = 1e-12;

        /// <summary>
        /// Returns the first character outside space (32) through underscore (95), or null when all
        /// fit; lower-case 'a' (97) is returned. An empty string gives null, and a null string
        /// throws in the foreach.
        /// </summary>
        public static char? ValidatePackedAsciiString(string text)
        {
            foreach (char ch in text)
            {
                if (ch < 32 || ch > 95)   //allowed char range is ' '(space) to '_'
                {
                    return ch;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first character above 255, or null if all fit; 'é' (233) passes while '€'
        /// (8364) is returned.
        /// </summary>
        public static char? ValidateAsciiString(string text)
        {
            foreach (char ch in text)
            {
                if (ch < 0 || ch > 255)
                {
                    return ch;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first character that is neither '0' nor '1', or null; "10x1" yields 'x'.
        /// Where is lazy, so the scan stops at the first hit.
        /// </summary>
        public static char? ValidateBitString(string text)
        {
            foreach (char ch in text.Where(ch => ch != '0' && ch != '1'))
            {
                return ch;
            }
            return null;
        }
        public static char? ValidateEuc(string text)
        {
            return null;
        }

        /// <summary>
        /// True when the value lies inside at least one range, false when at least one range was
        /// evaluated and none matched, true when nothing could be evaluated. For ranges [0,10] and
        /// [20,30], 25 matches the second range, while 15 fails both and returns false.
        /// </summary>
        public static bool CheckRanges(object value, RangeListT ranges)
        {
            // A missing value or range list means there is no constraint to enforce.
            if (value == null || ranges == null || ranges.Range == null)
            {
                return true;
            }

            // Distinguishes "no ranges evaluated" (accept) from "ranges evaluated and all
            // rejected" (reject).
            bool rangesSpecified = false;

            // TimeSpan reports TypeCode.Object, so it is handled before the switch through the
            // generic RangeCheck; its bounds must parse into a TimeSpan. Null entries are not
            // skipped here, but RangeCheck accepts them.
            if (value is TimeSpan)
            {
                foreach (RangeT range in ranges.Range)
                {
                    if (RangeCheck((TimeSpan)value, range))
                    {
                        return true;
                    }
                    rangesSpecified = true;
                }
            }
            else
            {
                TypeCode typeCode = Type.GetTypeCode(value.GetType());
                foreach (RangeT range in ranges.Range)
                {
                    // Skipping null entries without setting rangesSpecified means a list of only
                    // nulls accepts the value.
                    if (range != null)
                    {
                        // The TypeCode guarantees each unboxing cast matches the runtime type
                        // exactly; double and float bind to the non-generic tolerant overloads,
                        // and the other types bind to the generic one.
                        switch (typeCode)
                        {
                            case TypeCode.Byte:
                                if (RangeCheck((byte)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.SByte:
                                if (RangeCheck((sbyte)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.Int16:
                                if (RangeCheck((short)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.UInt16:
                                if (RangeCheck((ushort)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.Int32:
                                if (RangeCheck((int)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.UInt32:
                                if (RangeCheck((uint)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.Int64:
                                if (RangeCheck((long)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.UInt64:
                                if (RangeCheck((ulong)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.Double:
                                if (RangeCheck((double)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.Single:
                                if (RangeCheck((float)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            case TypeCode.DateTime:
                                if (RangeCheck((DateTime)value, range))
                                {
                                    return true;
                                }
                                rangesSpecified = true;
                                break;
                            // Types without a case, such as decimal, bool or string, are accepted
                            // at the first non-null range.
                            default:
                                return true;
                        }
                    }
                }
            }

            // Reached only when no range matched: an empty or all-null list gives true, and any
            // evaluated range gives false.
            return !rangesSpecified;
        }
        /// <summary>
        /// Inclusive check: value &gt;= min and &lt;= max, where a missing bound leaves that side
        /// open. A bound that cannot be converted to T also counts as missing. With neither bound
        /// usable the range never matches, while a null range accepts.
        /// </summary>
        private static bool RangeCheck<T>(T value, RangeT range) where T : struct, IComparable<T>
        {
            if (range == null)
            {
                return true;
            }

            T? min = null;
            T? max = null;

            if (range.MinimumValue != null)
            {
                min = GetVariantValue<T>(range.MinimumValue);
            }

            if (range.MaximumValue != null)
            {
                max = GetVariantValue<T>(range.MaximumValue);
            }

            if (!min.HasValue && !max.HasValue)
            {
                return false;
            }
            if (!min.HasValue)
            {
                return value.CompareTo(max.Value) <= 0;
            }
            if (!max.HasValue)
            {
                return value.CompareTo(min.Value) >= 0;
            }

            return value.CompareTo(max.Value) <= 0 && value.CompareTo(min.Value) >= 0;
        }
        /// <summary>
        /// Same rule as the generic overload, but equality allows the EPSILON tolerance. Because
        /// Compare ranks NaN below every number, a NaN value passes a max-only range and fails any
        /// range that has a minimum.
        /// </summary>
        private static bool RangeCheck(float floatValue, RangeT range)
        {
            if (range == null)
            {
                return true;
            }

            float? min = null;
            float? max = null;

            if (range.MinimumValue != null)
            {
                min = GetVariantValue<float>(range.MinimumValue);
            }

            if (range.MaximumValue != null)
            {
                max = GetVariantValue<float>(range.MaximumValue);
            }

            if (!min.HasValue && !max.HasValue)
            {
                return false;
            }
            if (!min.HasValue)
            {
                return Compare(floatValue, max.Value) <= 0;
            }
            if (!max.HasValue)
            {
                return Compare(floatValue, min.Value) >= 0;
            }

            return Compare(floatValue, max.Value) <= 0 && Compare(floatValue, min.Value) >= 0;
        }
        /// <summary>
        /// Double counterpart of the float overload, with the same bound and NaN rules.
        /// </summary>
        private static bool RangeCheck(double doubleValue, RangeT range)
        {
            if (range == null)
            {
                return true;
            }

            double? min = null;
            double? max = null;

            if (range.MinimumValue != null)
            {
                min = GetVariantValue<double>(range.MinimumValue);
            }

            if (range.MaximumValue != null)
            {
                max = GetVariantValue<double>(range.MaximumValue);
            }

            if (!min.HasValue && !max.HasValue)
            {
                return false;
            }
            if (!min.HasValue)
            {
                return Compare(doubleValue, max.Value) <= 0;
            }
            if (!max.HasValue)
            {
                return Compare(doubleValue, min.Value) >= 0;
            }

            return Compare(doubleValue, max.Value) <= 0 && Compare(doubleValue, min.Value) >= 0;
        }

        /// <summary>
        /// Reads a range bound as T, or returns null. Every failure, including exceptions from
        /// parsing or ConvertTo, becomes null, so the caller treats that bound as absent.
        /// </summary>
        private static T? GetVariantValue<T>(VariantT variant) where T : struct, IComparable<T>
        {
            if (variant == null || variant.Item == null)
            {
                return null;
            }

            try
            {
                FdiVariantType type = variant.ItemElementName;
                switch (type)
                {
                    // Scalar variants are written to an invariant-culture string and reparsed by
                    // Formatter according to the element name, then narrowed to T. A bound outside
                    // T's range makes Convert throw, which yields null.
                    case FdiVariantType.Boolean:
                    case FdiVariantType.Double:
                    case FdiVariantType.Duration:
                    case FdiVariantType.Float:
                    case FdiVariantType.Integer:
                    case FdiVariantType.UnsignedInteger:
                        {
                            try
                            {
                                string text = Convert.ToString(variant.Item, CultureInfo.InvariantCulture);
                                if (!string.IsNullOrEmpty(text))
                                {
                                    object value;
                                    if (Formatter.TryParseXmlStringToValue(text, variant.ItemElementName, out value))
                                    {
                                        return ConvertTo<T>(value);
                                    }
                                }
                                return null;
                            }
                            catch (Exception)
                            {
                                return null;
                            }
                        }
                    // Date variants are used only when Item is already a DateTime and T is
                    // DateTime; any other T gets null.
                    case FdiVariantType.Date:
                    case FdiVariantType.DateTime:
                    case FdiVariantType.Time:
                        {
                            DateTime? date = variant.Item as DateTime?;
                            if (date != null && typeof(T) == typeof(DateTime))
                            {
                                return (T)(ValueType)date.Value;
                            }
                            return null;
                        }
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks whether a numeric value fits an integer of eddSize bytes. Null, non-numeric
        /// input, widths other than 3, 5, 6 and 7, and conversion failures all return true.
        /// Signedness comes from the CLR type, not from the value: int 9000000 at 3 bytes exceeds
        /// 8388607 and fails, while uint 9000000 is below 16777215 and passes.
        /// </summary>
        public static bool IsValidEddValue(object value, int eddSize)
        {
            if (value == null || !IsNumeric(value))
            {
                return true;
            }
            try
            {
                switch (eddSize)
                {
                    case 3:
                        // Convert.ToInt64 rounds float and double to the nearest integer. It
                        // throws for values beyond long, such as a ulong above long.MaxValue, and
                        // the catch below turns that into true.
                        long threeByteValue = ConvertTo<long>(value);
                        if (IsSigned(value))
                        {
                            return (threeByteValue >= Edd_Signed3byte_Minvalue && threeByteValue <= Edd_Signed3byte_Maxvalue);
                        }
                        return (threeByteValue >= Edd_Unsigned_MinValue && threeByteValue <= Edd_UnSigned3byte_Maxvalue);
                    case 5:
                        long fiveByteValue = ConvertTo<long>(value);
                        if (IsSigned(value))
                        {
                            return (fiveByteValue >= Edd_Signed5byte_Minvalue && fiveByteValue <= Edd_Signed5byte_Maxvalue);
                        }
                        return (fiveByteValue >= Edd_Unsigned_MinValue && fiveByteValue <= Edd_UnSigned5byte_Maxvalue);
                    case 6:
                        long sixByteValue = ConvertTo<long>(value);
                        if (IsSigned(value))
                        {
                            return (sixByteValue >= Edd_Signed6byte_MinValue && sixByteValue <= Edd_Signed6byte_Maxvalue);
                        }
                        return (sixByteValue >= Edd_Unsigned_MinValue && sixByteValue <= Edd_UnSigned6byte_Maxvalue);
                    case 7:
                        long sevenByteValue = ConvertTo<long>(value);
                        if (IsSigned(value))
                        {
                            return (sevenByteValue >= Edd_Signed7byte_Minvalue && sevenByteValue <= Edd_Signed7byte_Maxvalue);
                        }
                        return (sevenByteValue >= Edd_Unsigned_MinValue && sevenByteValue <= Edd_UnSigned7byte_Maxvalue);
                    default:
                        return true;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// True only for the eleven built-in numeric types; numeric strings are not numeric here.
        /// </summary>
        public static bool IsNumeric(object value)
        {
            return (value is byte || value is sbyte ||
                        value is short || value is ushort ||
                        value is int || value is uint ||
                        value is long || value is ulong ||
                        value is float || value is double || value is decimal);
        }
        /// <summary>
        /// Selects the signed limits in IsValidEddValue; decimal is absent, so decimals are checked
        /// against the unsigned limits.
        /// </summary>
        private static bool IsSigned(object value)
        {
            return (value is sbyte || value is short || value is int || value is long || value is float || value is double);
        }

        /// <summary>
        /// For the ten primitive numeric targets, converts through the matching Convert method,
        /// which may round, parse or throw on overflow. Other targets such as DateTime or TimeSpan
        /// require the value to already be a T; anything else throws InvalidCastException.
        /// </summary>
        private static T ConvertTo<T>(object value) where T : struct, IComparable<T>
        {
            if (typeof(T) == typeof(byte))
            {
                return (T)(object)Convert.ToByte(value);
            }
            if (typeof(T) == typeof(sbyte))
            {
                return (T)(object)Convert.ToSByte(value);
            }
            if (typeof(T) == typeof(short))
            {
                return (T)(object)Convert.ToInt16(value);
            }
            if (typeof(T) == typeof(ushort))
            {
                return (T)(object)Convert.ToUInt16(value);
            }
            if (typeof(T) == typeof(int))
            {
                return (T)(object)Convert.ToInt32(value);
            }
            if (typeof(T) == typeof(uint))
            {
                return (T)(object)Convert.ToUInt32(value);
            }
            if (typeof(T) == typeof(long))
            {
                return (T)(object)Convert.ToInt64(value);
            }
            if (typeof(T) == typeof(ulong))
            {
                return (T)(object)Convert.ToUInt64(value);
            }
            if (typeof(T) == typeof(float))
            {
                return (T)(object)Convert.ToSingle(value);
            }
            if (typeof(T) == typeof(double))
            {
                return (T)(object)Convert.ToDouble(value);
            }

            if (value is T)
            {
                return (T)value;
            }

            throw new InvalidCastException(string.Format("Invalid cast From: {0} To: {1}", typeof(T), value.GetType()));
        }

        /// <summary>
        /// Three-way comparison with NaN ordered below every number and two NaNs equal;
        /// Compare(NaN, 0) is -1 and Compare(0, NaN) is 1. Non-NaN values within EPSILON are equal,
        /// and the rest use ordinary ordering.
        /// </summary>
        public static int Compare(float f1, float f2)
        {
            if (float.IsNaN(f1))
            {
                if (!float.IsNaN(f2))
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            else if (float.IsNaN(f2))
            {
                return 1;
            }
            else
            {
                if (Math.Abs(f1 - f2) < EPSILON)
                {
                    return 0;
                }
                else if (f1 < f2)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Double version of the same rule: NaN lowest, two NaNs equal, and the EPSILON tolerance
        /// before ordinary ordering.
        /// </summary>
        public static int Compare(double d1, double d2)
        {
            if (double.IsNaN(d1))
            {
                if (!double.IsNaN(d2))
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            else if (double.IsNaN(d2))
            {
                return 1;
            }
            else
            {
                if (Math.Abs(d1 - d2) < EPSILON)
                {
                    return 0;
                }
                else if (d1 < d2)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

    }
}
