/*
 * Describes and checks a parameter range for string values written as "length,text", where text
 * mixes plain characters with "#XX" hex escapes. The constructor reads the length and character
 * limits from the base Max/Min strings and builds padded Max/Min values from them. IsValid checks
 * an entered value against those limits and a set of forbidden separator characters. Formatting
 * cuts a value at its first "#00" terminator and turns printable hex escapes back into plain
 * characters.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obledex.CodeScanner.Model
{
    internal class StringRegisterRange : RegisterRange
    {
        private string max;
        private string min;

        public StringRegisterRange(string range) : base(range)
        {
            // Each base bound must have the form "N,#XX", which the split turns into exactly {"N",
            // "", "XX"}; anything else is rejected below.
            var maxArray = BaseMax.Split(',', '#');
            var minArray = BaseMin.Split(',', '#');
            if (maxArray.Length != 3 || maxArray[1] != "" || maxArray[2].Length != 2 ||
                minArray.Length != 3 || minArray[1] != "" || minArray[2].Length != 2)
            {
                throw new System.Exception("internal error: invalid Max/Min");
            }

            MaxLength = int.Parse(maxArray.First());
            MinLength = int.Parse(minArray.First());
            MaxChar = (char)int.Parse(maxArray.Last(), NumberStyles.HexNumber);
            MinChar = (char)int.Parse(minArray.Last(), NumberStyles.HexNumber);

            // The bounds are rebuilt as the length followed by that many copies of the limit
            // character's escape; for example, a base Max of "3,#7E" gives "3,#7E#7E#7E".
            max = string.Format("{0},", MaxLength);
            min = string.Format("{0},", MinLength);

            var placeholder = string.Format("#{0}", ((int)MaxChar).ToString("X2"));
            for (int i = 0; i < MaxLength; i++)
            {
                max += placeholder;
            }

            placeholder = string.Format("#{0}", ((int)MinChar).ToString("X2"));
            for (int i = 0; i < MinLength; i++)
            {
                min += placeholder;
            }
        }

        public override int ValueSegmentCount { get; } = 2;

        /// <summary>
        /// These characters are rejected both as plain text and as "#XX" escapes.
        /// </summary>
        private readonly char[] forbiddenChars = new char[] { '#', ',', ';', '{', '}' };

        public override bool IsValid(string value)
        {
            // Only the declared length before the first comma is checked against MinLength and
            // MaxLength; the count of characters in the text after it is not compared with that
            // length.
            var commaIndex = value.IndexOf(',');
            if (commaIndex == -1)
            {
                return false;
            }

            if (!int.TryParse(value.Substring(0, commaIndex), out var valueLength) ||
                valueLength > MaxLength || valueLength < MinLength)
            {
                return false;
            }

            var text = value.Substring(commaIndex + 1);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '#')
                {
                    // An escape needs two hex digits after the '#', so a '#' among the last two
                    // positions fails.
                    if (i + 2 >= text.Length)
                    {
                        return false;
                    }

                    if (!int.TryParse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                        out int intValue))
                    {
                        return false;
                    }

                    // An escaped character is checked only against the forbidden set; MinChar and
                    // MaxChar apply only to plain characters.
                    if (forbiddenChars.Where(item => item == intValue).Count() > 0)
                    {
                        return false;
                    }

                    // Skips the two hex digits so that the loop's own increment moves past the
                    // whole escape.
                    i += 2;
                    continue;
                }
                else
                {
                    if (text[i] < MinChar || text[i] > MaxChar)
                    {
                        return false;
                    }

                    if (forbiddenChars.Where(item => item == text[i]).Count() > 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override string Formatting(string value)
        {
            // Everything from the first "#00" onwards is dropped; for example, "2,#41#42#00"
            // becomes "2,#41#42" and then "2,AB".
            var zeroIndex = value.IndexOf("#00");
            if (zeroIndex != -1)
            {
                value = value.Substring(0, zeroIndex);
            }

            var items = value.Split(',');
            switch (items.Length)
            {
                case 1:
                    return FormatString(items.First());
                case 2:
                    return string.Format("{0},{1}", items.First(), FormatString(items.Last()));
                // Values with more than one comma are returned unchanged.
                default:
                    return value;
            }
        }

        public override string Max => max;

        public override string Min => min;

        public char MaxChar { get; }

        public char MinChar { get; }

        public int MaxLength { get; }

        public int MinLength { get; }

        private string FormatString(string text)
        {
            string result = text;
            // After each step the search restarts at i, which now points past a non-printable
            // escape or at the character that replaced a printable one.
            for (int i = result.IndexOf('#', 0); i != -1 && i + 2 < result.Length; i = result.IndexOf('#', i))
            {
                if (int.TryParse(result.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                    out int intVal))
                {
                    if (intVal > 31 && intVal < 127)
                    {
                        // Codes 32 to 126 become their character; Replace swaps every occurrence
                        // of this escape in the string, not only the one at i.
                        result = result.Replace(result.Substring(i, 3), ((char)intVal).ToString());
                    }
                    else
                    {
                        // Other codes stay escaped with their hex digits in upper case, and i
                        // moves onto the digits so that the next search starts after the '#'.
                        var charValue = result.Substring(i += 1, 2);
                        result = result.Remove(i, 2).Insert(i, charValue.ToUpper());
                    }
                }
                else
                {
                    // If the two characters after '#' are not hex, the search resumes after this
                    // '#'.
                    i += 1;
                }
            }
            return result;
        }

        private string FormatStringByRegex(string text)
        {
            return Regex.Replace(text, "#[a-fA-F0-9][a-fA-F0-9]", match =>
            {
                var matchString = match.ToString();
                var intVal = int.Parse(matchString.Substring(1), NumberStyles.HexNumber);
                if (intVal > 31 && intVal < 127)
                {
                    return ((char)intVal).ToString();
                }
                else
                {
                    return matchString;
                }
            });
        }
    }
}
