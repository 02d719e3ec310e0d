/*
 * Builds a comparer that puts integer strings first, in numeric order, then null, then all other
 * text in culture-sensitive order; for example "10", "2", "b", null, "a" sorts to "2", "10", null,
 * "a", "b".
 */
using System;
using System.Collections.Generic;

namespace Jalranor.Common.Comparers
{
    public static class MixedAlphaIntStringComparers
    {
        /// <summary>
        /// Each read of the property creates a new comparer instance.
        /// </summary>
        static public Comparer<string> MixedAlphaIntStringComparer
        {
            get
            {
                return Comparer<string>.Create((x, y) =>
                {
                    if (int.TryParse(x, out var xInt))
                    {
                        if(int.TryParse(y, out var yInt))
                        {
                            return xInt.CompareTo(yInt);
                        }
                        return -1;//we want ints first
                    }
                    else
                    {
                        if (int.TryParse(y, out var _))
                        {
                            return 1;//y is an int
                        }
                        //both x and y are either null or string
                        if (x == null)
                        {
                            return y == null ? 0 : -1;
                        }
                        // A non-null x compared with a null y returns a positive value, which
                        // keeps null ahead of text.
                        return x.CompareTo(y);
                    }
                });
            }
        }
    }
}
