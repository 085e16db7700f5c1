/*
 * Emptiness checks for sequences that treat null as empty, so IsNotEmpty is false for both null
 * and zero items.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> value)
        {
            return value == null || !value.Any();
        }

        public static bool IsNotEmpty<T>(this IList<T> value)
        {
            return !value.IsEmpty();
        }
    }
}
