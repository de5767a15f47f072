/*
 * Tests the value conversions between the FDI engine's typed values and the text a user sees or
 * edits: printf-style formatting and scanning with a culture, default display and edit formats,
 * XML lexical values, octet strings, device data values and the data type a UID parameter template
 * names. Each check calls one static method of Formatter, FdiDataValueConverter or
 * ParameterTypeParser and compares the result with a literal expected value. No state is shared
 * between checks apart from the invariant culture.
 */
using System;
using System.Globalization;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using uFDI.Infrastructure.Datatypes;
using Xunit;

namespace Tests.Engine
{
    public class ValueFormattingTests
    {
        /// <summary>
        /// The invariant culture fixes '.' as the decimal separator, so the expected strings hold
        /// on any machine.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        // The text a parameter shows for a value, and the value the same text gives back when edited.
        [Theory]
        [InlineData("%6.2f", 3.14159, "  3.14", 3.14)]
        [InlineData("%.3e", 12345.678, "1.235e+04", 12350.0)]
        [InlineData("%g", 0.00001, "1e-05", 0.00001)]
        [InlineData("%+05d", 42, "+0042", 42)]
        [InlineData("%-4u|", (ushort)7, "7   |", (ushort)7)]
        [InlineData("%#x", (sbyte)-1, "0xff", (sbyte)-1)]
        [InlineData("%o", 8u, "10", 8u)]
        [InlineData("%s", "pump", "pump", "pump")]
        public void PrintfShowsTheValueAndScanfReadsItBack(string format, object value, string text, object scanned)
        {
            // The scan target type comes from the boxed runtime type, so (ushort)7 scans as
            // TypeCode.UInt16 and must come back as a ushort for Assert.Equal to pass.
            var typeCode = Type.GetTypeCode(value.GetType());

            // Printf is checked against the expected text, and Scanf then reads that expected text
            // rather than Printf's output, so each direction is tested on its own. In the %.3e
            // case the value 12345.678 prints as 1.235e+04 and reads back as 12350.0, which is why
            // the scanned column can differ from the value.
            Assert.Equal(text, Formatter.Printf(format, value, Invariant));
            Assert.Equal(scanned, Formatter.Scanf(format, typeCode, text, Invariant));
        }

        [Fact]
        public void NumbersFollowTheCultureAndTheDefaultFormatsKeepTheTypesPrecision()
        {
            // de-DE uses a comma as the decimal separator, and the literal " bar" after the
            // conversion must be written by Printf and matched by Scanf.
            var german = new CultureInfo("de-DE");

            Assert.Equal("2,5 bar", Formatter.Printf("%.1f bar", 2.5, german));
            Assert.Equal(2.5, Formatter.Scanf("%.1f bar", TypeCode.Double, "2,5 bar", german));
            // The default display format for Single prints 0.1f as "0.1", without the extra digits
            // that widening it to double would show.
            Assert.Equal("0.1", Formatter.Printf(Formatter.GetDefaultDisplayFormat(TypeCode.Single), 0.1f, Invariant));
            // The default edit format for Double gives fifteen significant digits, so 1/3 shows
            // fifteen 3s.
            Assert.Equal("0.333333333333333", Formatter.Printf(Formatter.GetDefaultEditFormat(TypeCode.Double), 1.0 / 3, Invariant));
        }

        // Text that is no value of the format and type gives null, which the view models report as a type mismatch.
        [Theory]
        [InlineData("%d", TypeCode.Int32, "12a")]
        [InlineData("%d", TypeCode.Int32, "12.5")]
        [InlineData("%d", TypeCode.Byte, "256")]
        [InlineData("%x", TypeCode.SByte, "1ff")]
        [InlineData("%f", TypeCode.Single, "1e39")]
        [InlineData("%f", TypeCode.Double, "")]
        public void MalformedOrOutOfTypeTextScansToNull(string format, TypeCode typeCode, string text)
        {
            // The cases cover a trailing letter, a fraction for an integer, 256 for Byte, 0x1ff
            // for eight-bit SByte, 1e39 beyond Single's range and empty text.
            Assert.Null(Formatter.Scanf(format, typeCode, text, Invariant));
        }

        [Fact]
        public void XmlLexicalValuesParseIntoTheirVariantKind()
        {
            object value;

            // Integer yields a long, so -42L is expected. -INF is the XML Schema form of negative
            // infinity, P1DT2H is one day and two hours, and Time gives a DateTime on the first
            // day of year 1.
            Assert.True(Formatter.TryParseXmlStringToValue("-42", FdiVariantType.Integer, out value));
            Assert.Equal(-42L, value);
            Assert.True(Formatter.TryParseXmlStringToValue("-INF", FdiVariantType.Double, out value));
            Assert.Equal(double.NegativeInfinity, value);
            Assert.True(Formatter.TryParseXmlStringToValue("P1DT2H", FdiVariantType.Duration, out value));
            Assert.Equal(new TimeSpan(1, 2, 0, 0), value);
            Assert.True(Formatter.TryParseXmlStringToValue("13:45:00", FdiVariantType.Time, out value));
            Assert.Equal(new DateTime(1, 1, 1, 13, 45, 0), value);
            Assert.True(Formatter.TryParseXmlStringToValue("True", FdiVariantType.Boolean, out value));
            Assert.Equal(true, value);

            // Refusals: a negative unsigned value, a fraction for an integer, a non-number for a
            // float, and any text for the None kind.
            Assert.False(Formatter.TryParseXmlStringToValue("-1", FdiVariantType.UnsignedInteger, out value));
            Assert.False(Formatter.TryParseXmlStringToValue("1.5", FdiVariantType.Integer, out value));
            Assert.False(Formatter.TryParseXmlStringToValue("abc", FdiVariantType.Float, out value));
            Assert.False(Formatter.TryParseXmlStringToValue("1", FdiVariantType.None, out value));
        }

        [Fact]
        public void OctetStringsRoundTripInTheOctetFormat()
        {
            // The zero byte checks that each octet is padded to two digits.
            var octets = new byte[] { 0x01, 0xAB, 0x00 };

            // An empty format falls back to "#x", giving 0x-prefixed lowercase octets separated by
            // spaces. With "%02X:" the separator comes only between octets, not after the last
            // one.
            Assert.Equal("0x01 0xab 0x00", Formatter.FormatOctet(octets, string.Empty, "#x"));
            Assert.Equal("01:AB:00", Formatter.FormatOctet(octets, "%02X:", "#x"));
            // Text that is no printf format also falls back, here to "X", giving uppercase octets
            // separated by spaces.
            Assert.Equal("01 AB 00", Formatter.FormatOctet(octets, "no format", "X"));
            // Parsing accepts a CR LF as a separator and octets with or without the 0x prefix.
            Assert.Equal(octets, Formatter.ParseOctetString("0x01 0xab\r\n00", "#x", "#x"));
            Assert.Equal(octets, Formatter.ParseOctetString("01:AB:00", "%02X:", "#x"));

            // A bad hex digit, a value above 0xff and a negative decimal each make the whole parse
            // return null.
            Assert.Null(Formatter.ParseOctetString("0x01 0x1g", "#x", "#x"));
            Assert.Null(Formatter.ParseOctetString("0x100", "#x", "#x"));
            Assert.Null(Formatter.ParseOctetString("-1", "d", "#x"));
        }

        // The converter builds the data value written to the device, or refuses a value its type cannot hold.
        [Fact]
        public void FdiDataValueConverterMakesTheTypedValueOrRefuses()
        {
            DataValue dataValue;

            // The text "42" is parsed into the IntValue that the Int data type needs.
            Assert.True(FdiDataValueConverter.CreateFdiDataValue("42", uFDI.Infrastructure.Datatypes.DataType.Int, out dataValue));
            Assert.Equal(42, Assert.IsType<IntValue>(dataValue).Value);
            Assert.True(FdiDataValueConverter.CreateFdiDataValue(new byte[] { 1, 2 }, uFDI.Infrastructure.Datatypes.DataType.Binary, out dataValue));
            Assert.Equal(new byte[] { 1, 2 }, Assert.IsType<BinaryValue>(dataValue).Value);

            // 300 exceeds Byte, "4.2.1" is no double, "01:00" is refused for TimeSpan, and a plain
            // 1 is refused for Enum.
            Assert.False(FdiDataValueConverter.CreateFdiDataValue(300, uFDI.Infrastructure.Datatypes.DataType.Byte, out dataValue));
            Assert.False(FdiDataValueConverter.CreateFdiDataValue("4.2.1", uFDI.Infrastructure.Datatypes.DataType.Double, out dataValue));
            Assert.False(FdiDataValueConverter.CreateFdiDataValue("01:00", uFDI.Infrastructure.Datatypes.DataType.TimeSpan, out dataValue));
            Assert.False(FdiDataValueConverter.CreateFdiDataValue(1, uFDI.Infrastructure.Datatypes.DataType.Enum, out dataValue));
            // Only the last refusal is checked for leaving the out value null.
            Assert.Null(dataValue);
        }

        // Data type of a UID parameter from its template: kind, data type and size.
        [Theory]
        [InlineData("Enumeration", 1, uFDI.Infrastructure.Datatypes.DataType.UInt64, TypeCode.UInt64)]
        [InlineData("UnsignedInteger", 2, uFDI.Infrastructure.Datatypes.DataType.Index, TypeCode.UInt16)]
        [InlineData("SignedInteger", 8, uFDI.Infrastructure.Datatypes.DataType.Int64, TypeCode.Int64)]
        [InlineData("FloatingPoint", 4, uFDI.Infrastructure.Datatypes.DataType.Float, TypeCode.Single)]
        [InlineData("OCTET", 4, uFDI.Infrastructure.Datatypes.DataType.ByteString, TypeCode.Empty)]
        [InlineData("Date", 3, uFDI.Infrastructure.Datatypes.DataType.DateTime, TypeCode.DateTime)]
        [InlineData("TimeValue", 0, uFDI.Infrastructure.Datatypes.DataType.TimeSpan, TypeCode.Empty)]
        [InlineData("TimeValue", 8, uFDI.Infrastructure.Datatypes.DataType.DateTime, TypeCode.DateTime)]
        [InlineData(null, 0, uFDI.Infrastructure.Datatypes.DataType.SByte, TypeCode.SByte)]
        [InlineData("99", 2, uFDI.Infrastructure.Datatypes.DataType.SByte, TypeCode.Int16)]
        [InlineData("a label", 2, uFDI.Infrastructure.Datatypes.DataType.SByte, TypeCode.Int16)]
        public void ParameterTypeParserNamesTheDataTypeOfTheTemplate(string kind, int size, uFDI.Infrastructure.Datatypes.DataType fdiDataType, TypeCode clrDataType)
        {
            // A null kind leaves the parameter without a UITemplate, which gives SByte.
            var parameter = new ParameterT { UITemplate = kind == null ? null : new UiTemplateT { Item = TemplateItem(kind) } };
            // A size of 0 leaves UiTemplateSizeSpecified false, so the size counts as absent.
            if (size > 0)
            {
                parameter.UITemplate.UiTemplateSize = size;
                parameter.UITemplate.UiTemplateSizeSpecified = true;
            }

            var dataType = ParameterTypeParser.GetFdiDataType(parameter);

            Assert.Equal(fdiDataType, dataType);
            // The CLR type depends on the data type and the template size. UnsignedInteger with
            // size 2 gives Index and UInt16. TimeValue with no size gives TimeSpan and Empty, but
            // with size 8 gives DateTime.
            Assert.Equal(clrDataType, ParameterTypeParser.GetClrDataType(dataType, ParameterTypeParser.GetTempalateSize(parameter)));
        }

        /// <summary>
        /// Builds the template item for a kind name. The kind is tried against each enum in turn,
        /// and the first enum that accepts it decides the item.
        /// </summary>
        private static object TemplateItem(string kind)
        {
            NumericDataT numeric;
            StringDataT text;
            DateTimeDataT dateTime;
            // "Enumeration" is handled before the enum lookups because it maps to an item list,
            // not to a typed template.
            if (kind == "Enumeration")
            {
                return new EnumerationItemListT();
            }

            // Enum.TryParse also accepts digit strings, so "99" becomes a NumericTemplateT holding
            // an undefined NumericDataT value.
            if (Enum.TryParse(kind, out numeric))
            {
                return new NumericTemplateT { DataType = numeric };
            }

            if (Enum.TryParse(kind, out text))
            {
                return new StringTemplateT { DataType = text };
            }

            // A DateTimeDataT value is itself the item. Any other text, such as "a label", is
            // returned as a string item of no known kind.
            return Enum.TryParse(kind, out dateTime) ? (object)dateTime : kind;
        }
    }
}
