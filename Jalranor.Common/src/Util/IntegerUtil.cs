/*
 * Integer parsing that gives 0 or null instead of throwing, plus a decimal parser that accepts "$"
 * and ",".
 */
using System;

namespace Jalranor.Common.Util
{
    public static class IntegerUtil
    {
        /// <summary>
        /// Null, empty, non-numeric and out-of-range text are all invalid, so "3000000000" gives
        /// false.
        /// </summary>
        public static bool IsValidInteger(this string integerText)
        {
            if (string.IsNullOrEmpty(integerText))
            {
                return false;
            }

            try
            {
                int.Parse(integerText);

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
            catch (OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// Invalid text gives 0, which cannot be told apart from a real "0".
        /// </summary>
        public static int Parse(this string integerText)
        {
            return IsValidInteger(integerText) ? int.Parse(integerText) : 0;
        }

        public static int? ParseNullable(this string integerText)
        {
            return IsValidInteger(integerText) ? int.Parse(integerText) : (int?)null;
        }

        /// <summary>
        /// Null or whitespace-only text gives null. Commas and "$" are stripped before TryParse, so
        /// "$1,250.75" gives 1250.75, and text that still fails to parse gives null.
        /// </summary>
        public static decimal? ParseNullableDec(this string decimalText)
        {
            decimal result = default(decimal);

            if (decimalText == null || decimalText.Trim() == string.Empty)
            {
                return null;
            }

            if (decimal.TryParse(decimalText.SafeTrim().Replace(",", "").Replace("$", ""), out result))
            {
                return result;
            }

            return null;
        }
    }
}
