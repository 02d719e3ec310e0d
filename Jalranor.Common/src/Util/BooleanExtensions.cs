/*
 * Converts between bool and short flag values in both directions, and the nullable overloads pass
 * null straight through.
 */
namespace Jalranor.Common.Util
{
    public static class BooleanExtensions
    {
        public static bool? FromShort(this short? input)
        {
            if (!input.HasValue)
            {
                return null;
            }

            return FromShort(input.GetValueOrDefault());
        }

        /// <summary>
        /// Only 1 maps to true, so 0, 2 and -1 all give false.
        /// </summary>
        public static bool FromShort(this short input)
        {
            return input == 1 ? true : false;
        }

        public static short? ToShort(this bool? input)
        {
            if (!input.HasValue)
            {
                return null;
            }

            return ToShort(input.GetValueOrDefault());
        }

        /// <summary>
        /// True is stored as 1 and false as 0, which matches FromShort when reading the value back.
        /// </summary>
        public static short ToShort(this bool input)
        {
            return (short)(input ? 1 : 0);
        }
    }
}
