/*
 * Adds a string Contains overload that takes a StringComparison and is built on IndexOf.
 */
using System;

namespace Jalranor.Common.Util
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            if(toCheck == null)
            {
                return false;
            }
            // A null source makes null >= 0 false; an empty toCheck returns true.
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
