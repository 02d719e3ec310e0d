namespace Jalranor.Common.Comparers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary> 
    /// Some Brand names are alpha numeric and need some special formatting to sort numerically in Stock displays.
    /// This class breaks down a brand and sorts it following alpha numeric sorting rules.
    /// </summary>
    public class StockBrandComparer : IComparer, IComparer<string>
    {
        /// <summary>
        /// This is a composite pattern that evaluates to the following globs.
        /// #
        /// ## 
        /// ## ### ###
        /// # #### ###
        /// ### # ####
        /// ##### ### #
        /// ###### ### #
        /// </summary>
        private const string Pattern = @"^([A-Za-z]+)?(\s?\d+)(\s?[A-Za-z]+)?(\s?\d+)?$";
        /// <summary>
        /// Built once and shared by every compare call; the pattern takes optional letters, digits,
        /// optional letters, then optional digits, each later part allowing one leading space.
        /// </summary>
        private static readonly Regex BrandRegex = new Regex(Pattern);
        /// <summary>
        /// Culture-aware and case-insensitive, so "a12" and "A12" compare as equal in the text
        /// steps.
        /// </summary>
        private static readonly StringComparer Comparer = StringComparer.CurrentCultureIgnoreCase;

        /// <summary>
        /// A value indicating whether the x value is less than, equal to or greater than y value.
        /// </summary>
        /// <param name="x">Value to be compared.</param>
        /// <param name="y">Value to be compared.</param>
        public int Compare(object x, object y)
        {
            // A null or non-string argument is treated as an empty string, which still yields one
            // segment, so neither side ever has an empty list.
            var xSegments = GetSegments(x as string).ToList();
            var ySegments = GetSegments(y as string).ToList();

            // Because counts must be equal to reach the loop, maxSegments is just the shared
            // count.
            var maxSegments = Math.Max(xSegments.Count, ySegments.Count);
            // Brands with more matched groups always sort after brands with fewer, before any text
            // or number is looked at. For example "A12" has three segments (whole, "A", "12") and
            // sorts after "15", which has two.
            if (xSegments.Count != ySegments.Count)
            {
                if (xSegments.Count > ySegments.Count)
                {
                    return 1;
                }

                return -1;
            }

            // Segments are compared in order. Segment 0 is the whole regex match, so its text or
            // number is compared first.
            for (var i = 0; i < maxSegments; i++)
            {
                var xSegment = GetSegmentAtIndex(i, xSegments);
                var ySegment = GetSegmentAtIndex(i, ySegments);

                // XNOR may be more readable, but is not available implicitly in c#.  c# only has the ^ xor operator.  !(a^b)=xnor
                // https://en.wikipedia.org/wiki/Exclusive_or#Commutative_.28.22addition.22.29  Reverse

                // Both are null and Both are not null but might be different
                // T  ^  T    -> F
                // T  ^  F    -> T
                // F  ^  T    -> T
                // F  ^  F    -> F
                // So if they are both not the same, continue to process. Sort order for cases
                // (F,F) & (T,T) is not required.
                if (xSegment.Item1 == string.Empty ^ ySegment.Item1 == string.Empty)
                {
                    // This is reached only when exactly one side has no segment at this position,
                    // and that position is then skipped.
                    continue;
                }

                // When both segments parse as integers, the comparer gets boxed ints and compares
                // them as numbers. For example "9" against "12" gives 9 < 12, where text order
                // would put "12" first.
                if (xSegment.Item2.HasValue && ySegment.Item2.HasValue)
                {
                    var evaluate = Comparer.Compare(xSegment.Item2, ySegment.Item2);
                    if (0 != evaluate)
                    {
                        return evaluate;
                    }
                }
                else
                {
                    // If either side is non-numeric, the segment text is compared, culture-aware
                    // and ignoring case.
                    var evaluate = Comparer.Compare(xSegment.Item1, ySegment.Item1);
                    if (0 != evaluate)
                    {
                        return evaluate;
                    }
                }
            }

            // When every segment ties, the raw inputs decide, so the order stays consistent for
            // values whose segments are equal.
            return Comparer.Compare(x, y);
        }

        /// <summary>
        /// A value indicating whether the x value is less than, equal to or greater than y value.
        /// </summary>
        /// <param name="x">Value to be compared.</param>
        /// <param name="y">Value to be compared.</param>
        public int Compare(string x, string y)
        {
            // Forwards to the object overload so both comparer interfaces sort the same way.
            return this.Compare((object)x, y);
        }

        /// <summary>
        /// If a match is found, the group items will be returned to the caller.
        /// Returns the single segment without groups if no match was found.
        /// </summary>
        /// <param name="value">Brand segment, normally returned by the regexp.</param>
        /// <returns>Sequence of ValueTuples where each item represents a group found.  The ValueTuple is [groupValueAsString,groupValueAsInteger].</returns>
        private static IEnumerable<ValueTuple<string, int?>> GetSegments(string value)
        {
            // Null is treated as empty so the regex and TryParse never receive null.
            value = value ?? string.Empty;

            var matches = BrandRegex.Match(value);

            if (!matches.Success)
            {
                // A brand that does not fit the pattern becomes one segment. It carries a number
                // only if the whole string parses as an int.
                var singleSegmentValue = int.TryParse(value, out int integerValue) ? new ValueTuple<string, int?>(value, integerValue) : new ValueTuple<string, int?>(value, null);

                yield return singleSegmentValue;
            }
            else
            {
                // Group 0 is the entire match and comes first, followed by the captured groups in
                // order.
                for (var i = 0; i < matches.Groups.Count; i++)
                {
                    var stringValue = matches.Groups[i].Value;
                    // Optional groups that did not take part in the match are empty and are
                    // skipped, so the segment count depends on how many parts the brand has.
                    if (!string.IsNullOrEmpty(stringValue))
                    {                       
                        // The numeric text is rebuilt from the parsed int, so a captured " 07"
                        // becomes "7", 7 and the leading space and zeros are dropped. int.TryParse
                        // fails for digit runs beyond the int range, and such a segment stays
                        // text.
                        var integerValue = int.TryParse(stringValue, out int stringAsInt) ? new ValueTuple<string, int?>(stringAsInt.ToString(), stringAsInt) : new ValueTuple<string, int?>(stringValue, null);
                        
                        yield return integerValue;
                    }
                }
            }
        }

        /// <summary>
        /// Past the end of the list, this returns an empty text segment with no number, standing
        /// for a missing segment.
        /// </summary>
        private static ValueTuple<string, int?> GetSegmentAtIndex(int i, IReadOnlyList<ValueTuple<string, int?>> segments)
        {
            if (i < segments.Count)
            {
                return segments[i];
            }

            return new ValueTuple<string, int?>(string.Empty, null);
        }
    }
}
