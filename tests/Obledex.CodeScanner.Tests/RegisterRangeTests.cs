/*
 * Checks the register range types parsed from their range strings: integer bounds a~b,
 * colon-separated enumerations, strings with a length segment and an allowed character range, and
 * two-character values as #hh codes, including how Formatting rewrites input.
 */
using Obledex.CodeScanner.Model;
using Xunit;

namespace Obledex.CodeScanner.Tests
{
    public class RegisterRangeTests
    {
        [Fact]
        public void IntegerRangeKeepsItsBounds()
        {
            var range = new IntRegisterRange("1~50");
            Assert.True(range.IsValid("1") && range.IsValid("50"));
            // Null, empty, non-numeric and beyond-int input yields false instead of an exception.
            Assert.False(range.IsValid("0") || range.IsValid("51") || range.IsValid((string)null));
            Assert.False(range.IsValid("x") || range.IsValid("") || range.IsValid("99999999999"));
            Assert.Equal(("50", "1", 1), (range.Max, range.Min, range.ValueSegmentCount));
        }

        [Fact]
        public void EnumerationRangeTakesItsValuesOnly()
        {
            var range = new EnumRegisterRange("1:4:5");
            Assert.True(range.IsValid("4"));
            Assert.False(range.IsValid("2") || range.IsValid("x"));
            Assert.Equal(("5", "1"), (range.Max, range.Min));
        }

        [Fact]
        public void StringRangeChecksLengthAndCharacters()
        {
            // A string value has two segments, length then text, and a #hh code counts as one
            // character, so 3,A#0DB is valid.
            var range = new StringRegisterRange("0,#20~20,#7E");
            Assert.Equal((20, 0, 2), (range.MaxLength, range.MinLength, range.ValueSegmentCount));
            Assert.True(range.IsValid("0,") && range.IsValid("3,A#0DB"));
            Assert.False(range.IsValid("21,A") || range.IsValid("ABC") || range.IsValid("2,A;") ||
                range.IsValid("1,#7B") || range.IsValid("1,#0") || range.IsValid("1,\u00e9"));
            // Formatting turns #41 into A and upper-cases #0d; in the second case the output ends
            // after AB.
            Assert.Equal("AB#0D", range.Formatting("#41B#0d"));
            Assert.Equal("2,AB", range.Formatting("2,#41B#00C"));
        }

        [Fact]
        public void WCharRangeTakesTwoCharacters()
        {
            var range = new WCharRegisterRange("#00~#7F");
            Assert.True(range.IsValid("#0D#0A"));
            Assert.False(range.IsValid("#0D#80") || range.IsValid("AB") || range.IsValid("#0D#0"));
            // Plain characters become #hh codes, and input shorter than two characters is padded
            // with #00.
            Assert.Equal("#41#42", range.Formatting("AB"));
            Assert.Equal("#41#00", range.Formatting("A"));
            Assert.Equal("#0D#41", range.Formatting("#0dA"));
            Assert.Equal("#00#00", range.Formatting(""));
            Assert.Equal(("#7F#7F", "#00#00"), (range.Max, range.Min));
        }
    }
}
