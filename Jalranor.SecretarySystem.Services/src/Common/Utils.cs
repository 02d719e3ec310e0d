/*
 * Extension IsEmpty treats a null sequence as empty, so callers skip a separate null check.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalranor.SecretarySystem.Services.Common
{
    public static class Utils
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            if (source == null) return true;
            return !source.Any();

        }
    }
}
