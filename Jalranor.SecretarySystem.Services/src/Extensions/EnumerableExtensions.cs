/*
 * Builds a HashSet from any sequence, so duplicates collapse under the element type's default
 * equality comparer.
 */
using System.Collections.Generic;

namespace Jalranor.SecretarySystem.Services.Extensions
{
    public static class EnumerableExtensions
    {
        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
            => new HashSet<T>(source);
    }
}
