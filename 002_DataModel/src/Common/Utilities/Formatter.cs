/*
 * Turns parameter values into text and back using C printf-like formats. ParseFormat picks the
 * first conversion of a format, with the literal text around it, into a Specifier. Printf hands
 * that Specifier to FormatValue, which builds sign, prefix and digits (through FormatReal and
 * FormatExponent for floating point) and lets Pad apply width and flags. Scanf strips the literal
 * text, parses by conversion and lets ToTypeCode fit the number to the requested type. The octet
 * methods read one integer conversion per octet through ParseOctetFormat. Nothing is kept between
 * calls, and failures inside the try blocks end as an empty string, null or false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.Common.Utilities
{
    /// <summary>
    /// Formats and parses parameter values with the printf/scanf-like formats of the EDD (DISPLAY_FORMAT, EDIT_FORMAT),
    /// octet strings with the protocol's octet format, and the xs: lexical values of the UID variants.
    /// Public: the views (GaugeControlView) format with it too.
    /// </summary>
    public static class Formatter
    {
        /// <summary>
        /// One conversion of a format: %[flags][width][.precision][length]conversion.
        /// </summary>
        private sealed class Specifier
        {
            /// <summary>
            /// Flags hold the flag characters as written; Width 0 and Precision -1 mean the format
            /// gave none. Prefix and Suffix are the literal text before and after the conversion.
            /// </summary>
            public string Flags = string.Empty;
            public int Width;
            public int Precision = -1;
            public char Conversion;
            public string Prefix = string.Empty;
            public string Suffix = string.Empty;

            public bool Has(char flag)
            {
                return Flags.IndexOf(flag) >= 0;
            }
        }

        /// <summary>
        /// The conversions understood; a format whose first conversion uses any other letter is
        /// rejected as a whole.
        /// </summary>
        private const string Conversions = "diuoxXfFeEgGcs";

        public static string GetDefaultDisplayFormat(TypeCode typeCode)
        {
            return GetDefaultEditFormat(typeCode);
        }

        /// <summary>
        /// Unsigned types get %u; signed types and Boolean get %d; Single and Double get %g with up
        /// to 7 and 15 significant digits; every other type, Decimal and Char included, gets %s. A
        /// Boolean therefore prints as 0 or 1 and scans any nonzero integer as true.
        /// </summary>
        public static string GetDefaultEditFormat(TypeCode typeCode)
        {
            switch (typeCode)
            {
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    return "%u";
                case TypeCode.Single:
                    return "%.7g";
                case TypeCode.Double:
                    return "%.15g";
                case TypeCode.Boolean:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return "%d";
                default:
                    return "%s";
            }
        }

        /// <summary>
        /// Formats the value as printf does with the given EDD format; the literal text around the conversion is kept.
        /// </summary>
        public static string Printf(string format, object value, CultureInfo culture)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            // A null value gives an empty string before the format is even read.
            if (value == null)
            {
                return string.Empty;
            }

            // A format with no usable conversion (empty, plain text, or an unknown letter after %)
            // falls back to the type's default; for example, Printf("", 3.5, culture) formats with
            // %.15g and gives "3.5".
            var specifier = ParseFormat(format ?? string.Empty) ?? ParseFormat(GetDefaultDisplayFormat(Type.GetTypeCode(value.GetType())));
            try
            {
                return specifier.Prefix + FormatValue(specifier, value, culture) + specifier.Suffix;
            }
            catch (Exception)
            {
                // A value the conversion cannot handle, such as a non-numeric string under %d, is
                // written plainly, without the format's literal text.
                return Convert.ToString(value, culture);
            }
        }

        /// <summary>
        /// Reads the text as scanf does with the given EDD format and returns the value as the type given,
        /// or null when the text is not a value of that format and type.
        /// </summary>
        public static object Scanf(string format, TypeCode typeCode, string text, CultureInfo culture)
        {
            culture = culture ?? CultureInfo.CurrentCulture;
            var specifier = ParseFormat(format ?? string.Empty) ?? ParseFormat(GetDefaultEditFormat(typeCode));
            if (text == null)
            {
                return null;
            }

            text = text.Trim();
            // Literal text is matched after trimming and removed only when present, so with "%d
            // mA" both "12 mA" and "12" scan as 12.
            if (specifier.Prefix.Trim().Length > 0 && text.StartsWith(specifier.Prefix.Trim(), StringComparison.Ordinal))
            {
                text = text.Substring(specifier.Prefix.Trim().Length).Trim();
            }

            if (specifier.Suffix.Trim().Length > 0 && text.EndsWith(specifier.Suffix.Trim(), StringComparison.Ordinal))
            {
                text = text.Substring(0, text.Length - specifier.Suffix.Trim().Length).Trim();
            }

            try
            {
                object scanned;
                switch (specifier.Conversion)
                {
                    case 's':
                        // %s scans only into a String target; for any other type it gives null.
                        return typeCode == TypeCode.String ? text : null;
                    case 'c':
                        if (text.Length != 1)
                        {
                            return null;
                        }

                        // A single character scans as its character code, for example "A" as 65,
                        // which ToTypeCode then fits to the target type.
                        scanned = (long)text[0];
                        break;
                    case 'x':
                    case 'X':
                    case 'o':
                        // Hexadecimal and octal text scans as an unsigned 64-bit number;
                        // ToTypeCode later reads it in two's complement for signed targets.
                        scanned = ScanUnsigned(text, specifier.Conversion == 'o' ? 8 : 16);
                        break;
                    case 'd':
                    case 'i':
                    case 'u':
                        // Integer conversions accept only digits with an optional leading sign, so
                        // "12.5" or "1,000" give null; a negative number aimed at an unsigned type
                        // fails later in ToTypeCode and also gives null.
                        scanned = decimal.Parse(text, NumberStyles.AllowLeadingSign, culture);
                        break;
                    default:
                        // Floating-point conversions allow the culture's decimal point, an
                        // exponent and surrounding white space, but no thousands separators.
                        scanned = double.Parse(text, NumberStyles.Float, culture);
                        break;
                }

                return ToTypeCode(scanned, typeCode);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Parses the xs: lexical form of a UID variant value (or its invariant text) into its CLR value.
        /// </summary>
        public static bool TryParseXmlStringToValue(string text, FdiVariantType type, out object value)
        {
            value = null;
            if (text == null)
            {
                return false;
            }

            try
            {
                switch (type)
                {
                    case FdiVariantType.Boolean:
                        bool boolean;
                        // bool.TryParse takes "true" and "false" in any letter case; anything else
                        // goes to the xs:boolean reader, which also takes "1" and "0" and throws
                        // for the rest.
                        value = bool.TryParse(text.Trim(), out boolean) ? boolean : XmlConvert.ToBoolean(text);
                        break;
                    case FdiVariantType.Date:
                    case FdiVariantType.DateTime:
                    case FdiVariantType.Time:
                        // Date, DateTime and Time all become a DateTime. RoundtripKind keeps a "Z"
                        // or an offset in the value's kind, and NoCurrentDateDefault gives a bare
                        // time the minimum date instead of today's.
                        value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.RoundtripKind);
                        break;
                    case FdiVariantType.Double:
                        // The xs: readers accept the invariant decimal point and the special forms
                        // INF, -INF and NaN.
                        value = XmlConvert.ToDouble(text);
                        break;
                    case FdiVariantType.Float:
                        value = XmlConvert.ToSingle(text);
                        break;
                    case FdiVariantType.Duration:
                        value = XmlConvert.ToTimeSpan(text.Trim());
                        break;
                    case FdiVariantType.Integer:
                        // Integers take an optional sign and surrounding white space but no
                        // decimal point, exponent or group separator; text out of range throws and
                        // ends as false.
                        value = long.Parse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture);
                        break;
                    case FdiVariantType.UnsignedInteger:
                        value = ulong.Parse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture);
                        break;
                    case FdiVariantType.String:
                        value = text;
                        break;
                    default:
                        return false;
                }

                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Reads an octet string written in the octet format ("#x", "X", "%02x:", ...: one conversion per octet,
        /// the octets apart by blanks or the text after the conversion); null when a part is not an octet.
        /// </summary>
        public static byte[] ParseOctetString(string text, string octetFormat, string defaultFormatSpecifier)
        {
            // The default format is used only when the given one is not an integer conversion.
            var specifier = ParseOctetFormat(octetFormat) ?? ParseOctetFormat(defaultFormatSpecifier);
            if (specifier == null || text == null)
            {
                return null;
            }

            // Octets may be split by blanks, commas, semicolons or any character of the format's
            // trailing text. Example: with "%02x:" the suffix is ":", so "0a:ff:10" reads as 10,
            // 255, 16; with "#x" the text "0x0A 0xFF" reads as 10, 255.
            var separators = new List<char>(" \t\r\n,;");
            separators.AddRange(specifier.Suffix);
            var octets = new List<byte>();
            foreach (var part in text.Split(separators.ToArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    // The decimal conversions (d, i, u) take plain digits only, with no sign or
                    // white space.
                    ulong octet = specifier.Conversion == 'x' || specifier.Conversion == 'X' ? ScanUnsigned(part, 16)
                        : specifier.Conversion == 'o' ? ScanUnsigned(part, 8)
                        : ulong.Parse(part, NumberStyles.None, CultureInfo.InvariantCulture);
                    if (octet > byte.MaxValue)
                    {
                        // A single value above 255, or a single part that does not parse, rejects
                        // the whole string; an empty or blank text gives an empty array.
                        return null;
                    }

                    octets.Add((byte)octet);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return octets.ToArray();
        }

        /// <summary>
        /// Writes the octets in the octet format, or in the default one when the format is not an octet format.
        /// </summary>
        public static string FormatOctet(byte[] value, string formatSpecifier, string defaultFormatSpecifier)
        {
            // Each call parses a fresh Specifier, so the changes to Flags and Precision below stay
            // local to this call.
            var specifier = ParseOctetFormat(formatSpecifier) ?? ParseOctetFormat(defaultFormatSpecifier);
            if (specifier == null || value == null)
            {
                return string.Empty;
            }

            string prefix = string.Empty;
            // Here the '#' prefix goes on every octet, and the flag is removed because FormatValue
            // would add a prefix only to non-zero octets. Example: "#x" with octets 0 and 255
            // gives "0x00 0xff".
            if (specifier.Has('#'))
            {
                prefix = specifier.Conversion == 'x' ? "0x" : specifier.Conversion == 'X' ? "0X" : specifier.Conversion == 'o' ? "0" : string.Empty;
                specifier.Flags = specifier.Flags.Replace("#", string.Empty);
            }

            if (specifier.Precision < 0 && (specifier.Conversion == 'x' || specifier.Conversion == 'X'))
            {
                // Hexadecimal octets default to two digits each; octal and decimal octets are
                // padded only when the format asks for it.
                specifier.Precision = 2;
            }

            var builder = new StringBuilder();
            foreach (var octet in value)
            {
                if (builder.Length > 0)
                {
                    // The separator goes between octets and never after the last: the format's
                    // trailing text, or a single space when it has none.
                    builder.Append(specifier.Suffix.Length > 0 ? specifier.Suffix : " ");
                }

                builder.Append(prefix).Append(FormatValue(specifier, octet, CultureInfo.InvariantCulture));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reads the first conversion of the format with the literal text before and after it; null when there is none.
        /// </summary>
        private static Specifier ParseFormat(string format)
        {
            var literal = new StringBuilder();
            for (int index = 0; index < format.Length; index++)
            {
                if (format[index] != '%')
                {
                    literal.Append(format[index]);
                    continue;
                }

                if (index + 1 < format.Length && format[index + 1] == '%')
                {
                    literal.Append('%');
                    index++;
                    continue;
                }

                int end;
                var specifier = ParseConversion(format, index + 1, out end);
                // The first lone % decides: if no valid conversion follows it (an unknown letter,
                // or a % at the very end), the whole format is rejected, whatever comes later.
                if (specifier == null)
                {
                    return null;
                }

                specifier.Prefix = literal.ToString();
                // Only the first conversion is used; any later one stays in the suffix as literal
                // text.
                specifier.Suffix = format.Substring(end).Replace("%%", "%");
                return specifier;
            }

            return null;
        }

        private static Specifier ParseOctetFormat(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return null;
            }

            int end;
            // The leading % is optional here, so "02x" and "%02x" both parse; only integer
            // conversions are accepted, and the text after the conversion becomes the octet
            // separator.
            var specifier = ParseConversion(format, format[0] == '%' ? 1 : 0, out end);
            if (specifier == null || "diuoxX".IndexOf(specifier.Conversion) < 0)
            {
                return null;
            }

            specifier.Suffix = format.Substring(end);
            return specifier;
        }

        /// <summary>
        /// Reads flags, width, precision and length modifiers in C's order; for example "-8.3lf"
        /// gives flags "-", width 8, precision 3 and conversion 'f'. Length modifiers are skipped
        /// and have no effect. end is one past the conversion letter and is set even when the
        /// result is null.
        /// </summary>
        private static Specifier ParseConversion(string format, int index, out int end)
        {
            var specifier = new Specifier();
            int start = index;
            while (index < format.Length && "-+ #0".IndexOf(format[index]) >= 0)
            {
                index++;
            }

            specifier.Flags = format.Substring(start, index - start);
            specifier.Width = ReadNumber(format, ref index) ?? 0;
            if (index < format.Length && format[index] == '.')
            {
                index++;
                // A '.' with no digits after it means precision 0, as in printf.
                specifier.Precision = ReadNumber(format, ref index) ?? 0;
            }

            while (index < format.Length && "hlLqjzt".IndexOf(format[index]) >= 0)
            {
                index++;
            }

            end = index + 1;
            if (index >= format.Length || Conversions.IndexOf(format[index]) < 0)
            {
                return null;
            }

            specifier.Conversion = format[index];
            return specifier;
        }

        private static int? ReadNumber(string format, ref int index)
        {
            int start = index;
            while (index < format.Length && char.IsDigit(format[index]))
            {
                index++;
            }

            return index > start ? int.Parse(format.Substring(start, index - start), CultureInfo.InvariantCulture) : (int?)null;
        }

        private static string FormatValue(Specifier specifier, object value, CultureInfo culture)
        {
            string sign = string.Empty;
            string prefix = string.Empty;
            string digits;
            char conversion = specifier.Conversion;
            switch (conversion)
            {
                case 's':
                    digits = Convert.ToString(value, culture);
                    // For %s the precision cuts the text, so "%.3s" turns "abcdef" into "abc";
                    // text is never zero-padded.
                    if (specifier.Precision >= 0 && digits.Length > specifier.Precision)
                    {
                        digits = digits.Substring(0, specifier.Precision);
                    }

                    return Pad(specifier, string.Empty, digits, false);
                case 'c':
                    // %c writes a string value as it is and a number as the character with that
                    // code, for example 65 as "A".
                    return Pad(specifier, string.Empty, value is string ? (string)value : ((char)ToInteger(value)).ToString(), false);
                case 'd':
                case 'i':
                    // A floating-point value is rounded half away from zero, so 2.5 gives 3 and
                    // -2.5 gives -3; for a non-negative number the '+' flag wins over ' '.
                    decimal integer = ToInteger(value);
                    sign = integer < 0 ? "-" : specifier.Has('+') ? "+" : specifier.Has(' ') ? " " : string.Empty;
                    digits = Math.Abs(integer).ToString(CultureInfo.InvariantCulture);
                    break;
                case 'u':
                case 'o':
                case 'x':
                case 'X':
                    // Unsigned conversions print a negative number in two's complement of the
                    // value's own width, so -1 as Int16 under %x gives "ffff"; the '+' and ' '
                    // flags add no sign here.
                    ulong unsigned = ToUnsigned(value);
                    digits = conversion == 'u' ? unsigned.ToString(CultureInfo.InvariantCulture)
                        : conversion == 'o' ? Convert.ToString(unchecked((long)unsigned), 8)
                        : unsigned.ToString(conversion == 'x' ? "x" : "X", CultureInfo.InvariantCulture);
                    // As in printf, a zero value gets no "0x" or leading-0 prefix under '#'.
                    if (specifier.Has('#') && unsigned != 0)
                    {
                        prefix = conversion == 'o' ? "0" : conversion == 'x' ? "0x" : "0X";
                    }

                    break;
                default:
                    double real = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    sign = real < 0 ? "-" : specifier.Has('+') ? "+" : specifier.Has(' ') ? " " : string.Empty;
                    digits = FormatReal(specifier, Math.Abs(real), culture);
                    // Floating-point text is zero-padded under '0' only when it is a finite
                    // number; nan and inf are padded with spaces.
                    return Pad(specifier, sign, digits, !double.IsNaN(real) && !double.IsInfinity(real));
            }

            if (specifier.Precision >= 0)
            {
                // For integers the precision is a minimum digit count, so "%.4d" with 42 gives
                // "0042", and precision 0 writes nothing for 0. Once a precision is given, the '0'
                // flag no longer pads.
                digits = specifier.Precision == 0 && digits == "0" ? string.Empty : digits.PadLeft(specifier.Precision, '0');
            }

            return Pad(specifier, sign + prefix, digits, specifier.Precision < 0);
        }

        private static string FormatReal(Specifier specifier, double value, CultureInfo culture)
        {
            char conversion = specifier.Conversion;
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                // NaN and infinities are written as printf writes them, upper-case for F, E and G;
                // the caller has already taken the sign from the value.
                string text = double.IsNaN(value) ? "nan" : "inf";
                return char.IsUpper(conversion) ? text.ToUpperInvariant() : text;
            }

            // Without a precision, six digits are used, as in printf.
            int precision = specifier.Precision < 0 ? 6 : specifier.Precision;
            bool alternate = specifier.Has('#');
            string result;
            if (conversion == 'g' || conversion == 'G')
            {
                precision = precision == 0 ? 1 : precision;
                string scientific = value.ToString("E" + (precision - 1), CultureInfo.InvariantCulture);
                int exponent = int.Parse(scientific.Substring(scientific.IndexOf('E') + 1), CultureInfo.InvariantCulture);
                // The exponent comes from the value already rounded to the precision, and it picks
                // the form. Example: 123456789 with %g gives "1.23457E+008", and exponent 8 >= 6
                // selects "1.23457e+08"; 0.0001 gives exponent -4, which selects fixed form with 9
                // decimals, "0.000100000".
                result = exponent < -4 || exponent >= precision
                    ? FormatExponent(value, precision - 1, conversion == 'G')
                    : value.ToString("F" + (precision - 1 - exponent), CultureInfo.InvariantCulture);
                // Without '#', trailing zeros and a bare point are cut from the mantissa only, so
                // "0.000100000" becomes "0.0001" and any exponent stays.
                if (!alternate && result.Contains("."))
                {
                    int mantissaEnd = result.IndexOfAny(new[] { 'e', 'E' });
                    string mantissa = mantissaEnd < 0 ? result : result.Substring(0, mantissaEnd);
                    result = mantissa.TrimEnd('0').TrimEnd('.') + (mantissaEnd < 0 ? string.Empty : result.Substring(mantissaEnd));
                }
            }
            else if (conversion == 'e' || conversion == 'E')
            {
                result = FormatExponent(value, precision, conversion == 'E');
            }
            else
            {
                result = value.ToString("F" + precision, CultureInfo.InvariantCulture);
            }

            // '#' forces a decimal point, so "%#.0f" with 3 gives "3."; with an exponent the point
            // goes before the 'e'.
            if (alternate && !result.Contains("."))
            {
                int mantissaEnd = result.IndexOfAny(new[] { 'e', 'E' });
                result = mantissaEnd < 0 ? result + "." : result.Insert(mantissaEnd, ".");
            }

            // Everything above uses the invariant '.', and the culture's separator goes in only
            // here; under a culture with a comma, 3.5 reads "3,5".
            return result.Replace(".", culture.NumberFormat.NumberDecimalSeparator);
        }

        /// <summary>
        /// d.ddde+xx as printf writes it: the exponent has its sign and at least two digits.
        /// </summary>
        private static string FormatExponent(double value, int precision, bool upper)
        {
            string text = value.ToString("E" + precision, CultureInfo.InvariantCulture);
            int exponentStart = text.IndexOf('E');
            int exponent = int.Parse(text.Substring(exponentStart + 1), CultureInfo.InvariantCulture);
            // .NET writes three exponent digits ("E+004"); this rewrites them as printf does, with
            // at least two, so "e+04", while 1e200 keeps "e+200".
            return text.Substring(0, exponentStart) + (upper ? "E" : "e") + (exponent < 0 ? "-" : "+") + Math.Abs(exponent).ToString("00", CultureInfo.InvariantCulture);
        }

        private static string Pad(Specifier specifier, string sign, string digits, bool zeroPadding)
        {
            // Width counts the sign and prefix too. '-' pads with spaces on the right and wins
            // over '0'; '0' puts zeros between sign and digits only where zeroPadding allows it.
            // Example: "%05d" with -42 leaves padding 2 and gives "-0042", and "%5d" gives "
            // -42".
            int padding = specifier.Width - sign.Length - digits.Length;
            if (padding <= 0)
            {
                return sign + digits;
            }

            if (specifier.Has('-'))
            {
                return sign + digits + new string(' ', padding);
            }

            return zeroPadding && specifier.Has('0') ? sign + new string('0', padding) + digits : new string(' ', padding) + sign + digits;
        }

        private static decimal ToInteger(object value)
        {
            if (value is double || value is float)
            {
                // Floating-point values round half away from zero; other values, Boolean included,
                // convert straight to decimal, so true becomes 1.
                return Math.Round(Convert.ToDecimal(value, CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero);
            }

            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value as an unsigned integer; a negative value as its two's complement in the width of its type.
        /// </summary>
        private static ulong ToUnsigned(object value)
        {
            decimal integer = ToInteger(value);
            if (integer >= 0)
            {
                return (ulong)integer;
            }

            // Example: -1 as Int16 first has all 64 bits set, then is masked to 65535; an Int64 or
            // a negative floating-point value keeps all 64 bits.
            ulong complement = unchecked((ulong)(long)integer);
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte:
                    return complement & byte.MaxValue;
                case TypeCode.Int16:
                    return complement & ushort.MaxValue;
                case TypeCode.Int32:
                    return complement & uint.MaxValue;
                default:
                    return complement;
            }
        }

        private static ulong ScanUnsigned(string text, int numberBase)
        {
            // Only base 16 takes a "0x" or "0X" prefix; a sign or empty text (such as "0x" alone)
            // is rejected, so only unsigned digit text passes.
            if (numberBase == 16 && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            if (text.Length == 0 || text[0] == '+' || text[0] == '-')
            {
                throw new FormatException();
            }

            return Convert.ToUInt64(text, numberBase);
        }

        /// <summary>
        /// Converts a scanned number to the type given; null when it is not a value of that type.
        /// A hexadecimal or octal number takes a signed type in two's complement of the type's width.
        /// </summary>
        private static object ToTypeCode(object scanned, TypeCode typeCode)
        {
            if (scanned is double)
            {
                double real = (double)scanned;
                switch (typeCode)
                {
                    case TypeCode.Double:
                        return real;
                    case TypeCode.Single:
                        // A finite number beyond the Single range would turn into infinity, so it
                        // is refused (for example 1e39); an infinite Double stays infinite.
                        return float.IsInfinity((float)real) && !double.IsInfinity(real) ? null : (object)(float)real;
                    default:
                        // Integer targets take only whole finite numbers, so "12.0" under %f scans
                        // as 12 while "12.5" gives null; a value out of range throws in the
                        // decimal path, and Scanf then returns null.
                        if (double.IsNaN(real) || double.IsInfinity(real) || Math.Truncate(real) != real)
                        {
                            return null;
                        }

                        return ToTypeCode((decimal)real, typeCode);
                }
            }

            if (scanned is ulong)
            {
                ulong unsigned = (ulong)scanned;
                switch (typeCode)
                {
                    case TypeCode.SByte:
                        // Hexadecimal or octal text fills a signed type bit for bit within its
                        // width: "ff" into SByte gives -1, "ffff" into Int16 gives -1, and "1ff"
                        // into SByte is refused. Int64 takes all 64 bits.
                        return unsigned <= byte.MaxValue ? (object)unchecked((sbyte)unsigned) : null;
                    case TypeCode.Int16:
                        return unsigned <= ushort.MaxValue ? (object)unchecked((short)unsigned) : null;
                    case TypeCode.Int32:
                        return unsigned <= uint.MaxValue ? (object)unchecked((int)unsigned) : null;
                    case TypeCode.Int64:
                        return unchecked((long)unsigned);
                }
            }

            // Every other case, including unsigned and floating-point targets, decimal integers
            // and %c codes, goes through Convert.ChangeType, which throws on overflow; a number
            // never becomes a String here.
            return typeCode == TypeCode.String ? null : Convert.ChangeType(scanned, typeCode, CultureInfo.InvariantCulture);
        }
    }
}
