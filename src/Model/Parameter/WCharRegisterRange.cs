/*
 * Describes a parameter range for a value of exactly two characters, kept in the form "#XX#XX".
 * The constructor reads a single-character bound from each of the base Max/Min strings, which must
 * have the form "#XX". The reported Max and Min repeat that bound twice. IsValid accepts
 * six-character input, and Formatting turns the shorter plain or mixed forms into the escaped
 * form.
 */
using System.Globalization;
using System.Linq;

namespace Obledex.CodeScanner.Model
{
    internal class WCharRegisterRange : RegisterRange
    {
        public WCharRegisterRange(string range) : base(range)
        {
            // The hex parse runs before the shape check below, so a bound that is not hex throws
            // from int.Parse rather than from the explicit exception.
            MaxChar = (char)int.Parse(BaseMax.Substring(1), NumberStyles.HexNumber);
            MinChar = (char)int.Parse(BaseMin.Substring(1), NumberStyles.HexNumber);

            if (BaseMax.Length != 3 || !BaseMax.StartsWith("#") ||
                BaseMin.Length != 3 || !BaseMin.StartsWith("#"))
            {
                throw new System.Exception("internal error: invalid Max/Min");
            }
        }

        public override int ValueSegmentCount { get; } = 1;

        public int MaxLength { get; } = 2;

        public int MinLength { get; } = 2;

        public override bool IsValid(string value)
        {
            // Only the full escaped form of six characters, such as "#41#42", passes this check.
            if (value.Length != 6)
            {
                return false;
            }

            if (value.StartsWith("#"))
            {
                // Skip(1) drops the empty piece that comes before the leading '#'; each remaining
                // piece must be two hex digits whose code lies between MinChar and MaxChar.
                foreach (var item in value.Split('#').Skip(1))
                {
                    if (item.Length != 2)
                    {
                        return false;
                    }

                    if (!int.TryParse(item, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var intValue) ||
                        intValue > MaxChar || intValue < MinChar)
                    {
                        return false;
                    }
                }
            }
            else
            {
                if (value.Length > MaxLength || value.Length < MinLength)
                {
                    return false;
                }

                // Plain characters are compared directly against the character bounds.
                foreach (var item in value)
                {
                    if (item < MinChar || item > MaxChar)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override string Formatting(string value)
        {
            switch (value.Length)
            {
                // Missing characters are padded with "#00"; for example, "A" becomes "#41#00" and
                // "AB" becomes "#41#42".
                case 0:
                    return "#00#00";
                case 1:
                    return string.Format("#{0:X2}#00", (int)value[0]);
                case 2:
                    return string.Format("#{0:X2}#{1:X2}", (int)value[0], (int)value[1]);
                case 3:
                    // A single escape such as "#4a" becomes "#4A#00".
                    if (value[0] == '#' &&
                        int.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                    {
                        return value.ToUpper() + "#00";
                    }
                    return value;
                case 4:
                    // A mixed value has its plain character escaped and its hex part uppercased:
                    // "#41B" gives "#41#42", and "A#42" gives "#41#42".
                    if (value[0] == '#' &&
                        int.TryParse(value.Substring(1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                    {
                        return value.Substring(0, 3).ToUpper() + string.Format("#{0:X2}", (int)value[3]);
                    }

                    if (value[1] == '#' &&
                        int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                    {
                        return string.Format("#{0:X2}", (int)value[0]) + value.Substring(1).ToUpper();
                    }
                    return value;
                case 6:
                    // An already escaped value only has its hex digits uppercased; any value with
                    // a different length or layout is returned unchanged.
                    if (value[0] == '#' && value[3] == '#' &&
                        int.TryParse(value.Substring(1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _) &&
                        int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                    {
                        return value.ToUpper();
                    }
                    return value;
                default:
                    return value;
            }
        }

        /// <summary>
        /// The bound character is written twice, so a MaxChar of 0x7E gives "#7E#7E".
        /// </summary>
        public override string Max => string.Format("#{0}#{0}", ((int)MaxChar).ToString("X2"));

        public override string Min => string.Format("#{0}#{0}", ((int)MinChar).ToString("X2"));

        public char MaxChar { get; }

        public char MinChar { get; }
    }
}
