namespace Jalranor.SecretarySystem.Client.Extensions
{
    /// <summary>
    /// Bounds for an int, read left to right: index.AtMost(last) never passes the last index.
    /// </summary>
    public static class IntExtensions
    {
        /// <summary>
        /// The value, or max when the value is larger.
        /// </summary>
        public static int AtMost(this int value, int max)
        {
            return value > max ? max : value;
        }

        /// <summary>
        /// The value, or min when the value is smaller.
        /// </summary>
        public static int AtLeast(this int value, int min)
        {
            return value < min ? min : value;
        }
    }
}
