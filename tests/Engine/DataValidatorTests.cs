/*
 * Tests DataValidator's static checks. A value passes a range list when any one range holds it,
 * and EDD sizes of three to seven bytes bound integers. The string checks return the first
 * character a string kind does not allow, or null when all are allowed.
 */
using System;
using Fdi.Ui.Common.Utilities;
using Fdi.Ui.DataModel;
using Xunit;

namespace Tests.Engine
{
    public class DataValidatorTests
    {
        private static RangeT Range(FdiVariantType kind, object minimum, object maximum)
        {
            // A null bound gives a null MinimumValue or MaximumValue, which is an open end; Item
            // carries the bound either as text or as a typed value, tagged with kind.
            return new RangeT
            {
                MinimumValue = minimum == null ? null : new VariantT { ItemElementName = kind, Item = minimum },
                MaximumValue = maximum == null ? null : new VariantT { ItemElementName = kind, Item = maximum },
            };
        }

        [Fact]
        public void ValueIsInRangeWhenAnyRangeHoldsIt()
        {
            var ranges = new RangeListT { Range = new[] { Range(FdiVariantType.Integer, "0", "10"), Range(FdiVariantType.Integer, "100", "200") } };

            // 150 lies in 100–200, 50 falls between the two ranges, a byte 255 is above 200, and a
            // null range list accepts any value.
            Assert.True(DataValidator.CheckRanges(150, ranges));
            Assert.False(DataValidator.CheckRanges(50, ranges));
            Assert.False(DataValidator.CheckRanges((byte)255, ranges));
            Assert.True(DataValidator.CheckRanges(50, null));
        }

        // Floating values compare within 1e-12; an open or malformed bound leaves only the other bound; durations compare with duration bounds.
        [Fact]
        public void RangeBoundsOfOtherKindsAndMalformedBounds()
        {
            var closed = new RangeListT { Range = new[] { Range(FdiVariantType.Double, 0.0, 100.0) } };
            var malformedMinimum = new RangeListT { Range = new[] { Range(FdiVariantType.Float, "abc", 5.5f) } };
            var bothMalformed = new RangeListT { Range = new[] { Range(FdiVariantType.Integer, "x", "y") } };

            // 100 + 1e-13 exceeds the maximum by less than the tolerance and passes, while 100.001
            // does not.
            Assert.True(DataValidator.CheckRanges(100.0 + 1e-13, closed));
            Assert.False(DataValidator.CheckRanges(100.001, closed));
            // The minimum "abc" is ignored, so only the 5.5 maximum applies: -1e6 passes and 5.6
            // fails.
            Assert.True(DataValidator.CheckRanges(-1e6f, malformedMinimum));
            Assert.False(DataValidator.CheckRanges(5.6f, malformedMinimum));
            // With both bounds malformed the value is rejected, unlike a null range list, which
            // accepts it.
            Assert.False(DataValidator.CheckRanges(1, bothMalformed));

            // The bounds are ISO 8601 durations: 0 seconds to 1 hour, which 30 minutes is within
            // and 2 hours is not.
            var durations = new RangeListT { Range = new[] { Range(FdiVariantType.Duration, "PT0S", "PT1H") } };
            Assert.True(DataValidator.CheckRanges(TimeSpan.FromMinutes(30), durations));
            Assert.False(DataValidator.CheckRanges(TimeSpan.FromHours(2), durations));
        }

        [Fact]
        public void EddSizesOfThreeToSevenBytesBoundTheValue()
        {
            // A signed 3-byte value tops out at 2^23 − 1 = 8388607. The unsigned 16777215u = 2^24
            // − 1 is also accepted, so unsigned values get the unsigned range.
            Assert.True(DataValidator.IsValidEddValue(8388607, 3));
            Assert.False(DataValidator.IsValidEddValue(8388608, 3));
            Assert.True(DataValidator.IsValidEddValue(16777215u, 3));
            // The 5-byte signed minimum is −2^39 = −549755813888, and this value is one below it.
            Assert.False(DataValidator.IsValidEddValue(-549755813889L, 5));
            // Size 8 lies outside three to seven, so the value is not bounded; a non-numeric value
            // passes at any size.
            Assert.True(DataValidator.IsValidEddValue(long.MaxValue, 8));
            Assert.True(DataValidator.IsValidEddValue("text", 3));
        }

        [Fact]
        public void StringKindsNameTheFirstCharacterTheyDoNotAllow()
        {
            Assert.Null(DataValidator.ValidatePackedAsciiString("PUMP_1"));
            // Packed ASCII rejects lowercase, so "PaMP" yields its 'a'; a valid string yields
            // null.
            Assert.Equal('a', DataValidator.ValidatePackedAsciiString("PaMP"));
            Assert.Equal('2', DataValidator.ValidateBitString("0120"));
            Assert.Equal('\u0100', DataValidator.ValidateAsciiString("A\u0100"));
        }
    }
}
