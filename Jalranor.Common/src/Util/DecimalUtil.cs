/*
 * Decimal parsing that is lenient about currency symbols and thousands separators, with a zero or
 * null fallback, plus truncating and fixed-precision display helpers. Parsing uses the current
 * culture.
 */
using System;

namespace Jalranor.Common.Util
{
    public static class DecimalUtil
    {
        /// <summary>
        /// Returns false for null or text that cannot be parsed.
        /// </summary>
        public static bool IsValidDecimal(string decimalText)
        {
            try
            {
                decimal.Parse(decimalText);

                return true;
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static decimal ParseDecimal(this string input)
        {
            return Parse(input);
        }

        /// <summary>
        /// The "$" and "," characters are stripped before validating, so "$1,234.50" gives 1234.50.
        /// Text that stays invalid gives 0.
        /// </summary>
        public static decimal Parse(string decimalText)
        {
            decimalText = decimalText.SafeTrim().Replace("$", "");
            decimalText = decimalText.SafeTrim().Replace(",", "");

            return IsValidDecimal(decimalText) ? decimal.Parse(decimalText) : decimal.Zero;
        }

        /// <summary>
        /// Unlike Parse, "$" and "," are not stripped here, so "$5" gives null.
        /// </summary>
        public static decimal? ParseNullable(string decimalText)
        {
            return IsValidDecimal(decimalText) ? decimal.Parse(decimalText) : (decimal?)null;
        }

        /// <summary>
        /// Floors at the given number of digits rather than rounding. 1.239 gives 1.23, and -1.231
        /// gives -1.24 because Floor moves toward negative infinity.
        /// </summary>
        public static decimal RoundDown(this decimal input, int digits = 2)
        {
            var precint = (decimal)Math.Pow(10, digits);
            return Math.Floor(input * precint) / precint;
        }

        /// <summary>
        /// The input is converted to text, and each ".." is collapsed to "." before parsing. For
        /// example, "12..5" gives 12.5, while null or unparsable input gives null.
        /// </summary>
        public static decimal? ParseNullableDecimal(this object input)
        {
            if (input == null)
            {
                return null;
            }

            var decimalText = input.ToString();

            if (decimalText.Contains(".."))
            {
                decimalText = decimalText.Replace("..", ".");
            }

            return ParseNullable(decimalText);
        }

        /// <summary>
        /// decimalPlaces of 2 builds the format "0.00", so 3.1 gives "3.10". A null input gives
        /// null.
        /// </summary>
        public static string FormatForDisplay(this decimal? input, int decimalPlaces)
        {
            if (!input.HasValue)
            {
                return null;
            }

            var format = "0." + "".PadRight(decimalPlaces, '0');

            return input.Value.ToString(format);
        }
    }
}
