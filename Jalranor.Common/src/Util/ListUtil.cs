using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.Common.Util
{
    public static class ListUtil
    {

        /// <summary>
        /// Add to the list if not already added
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="value"></param>
        public static void AddIfNotThere<T>(this List<T> list, T value)
        {
            // Uses the element type's default equality, so the check is a linear scan, and
            // duplicates already in the list are left as they are.
            if (!list.Contains(value))
            {
                list.Add(value);
            }
        }

        /// <summary>
        /// Add to the list if not already there, and if source is null it will create a new list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="value"></param>
		public static List<T> AddIfNotThere<T>(this List<T> list, T value, bool createIfNull)
		{
			// The caller must keep the returned list, because a list created here cannot reach the
			// caller's variable. A null list with createIfNull false returns null.
			if (list != null)
			{
				if (!list.Contains(value))
				{
					list.Add(value);
				}
			}
			else if (createIfNull)
			{
				list = new List<T>() { value };
			}
			return list;
		}

        /// <summary>
        /// Returns the new object if it has value, otherwise returns the original list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="newList"></param>
        /// <param name="onlyChooseNewListIfOriginalListEmpty"></param>
        /// <returns></returns>
        public static List<T> ChooseWhichListPopulated<T>(this List<T> list, List<T> newList, bool onlyChooseNewListIfOriginalListEmpty)
        {
            if (newList != null && newList.Count > 0)
            {
                // The new list wins when it has items and the flag is off or the original is null
                // or empty. Example: list [1], newList [2] and the flag true return [1].
                if (!onlyChooseNewListIfOriginalListEmpty ||
                    list == null ||
                    (list != null && list.Count == 0))
                {
                    return newList;
                }
            }

            return list;
        }

        /// <summary>
        /// Distinct using lambda
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="source"></param>
        /// <param name="keySelector"></param>
        /// <returns></returns>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Execution is deferred and each enumeration starts a fresh key set. The first element
            // per key is kept and source order is preserved.
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }


        public static void AddIfTrue<T>(this List<T> input, bool condition, T addValue)
        {
            if (condition)
            {
                input.Add(addValue);
            }
        }

    }
}
