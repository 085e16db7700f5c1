/*
 * Provides list helpers. One replaces a list's contents in place. One decides whether a
 * property-category filter means "any type". One builds a dictionary that keeps the first item per
 * key instead of throwing on duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorreLor.Model;

namespace TorreLor.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Clears first, so callers holding the same list instance see the new contents. A null
        /// target is ignored.
        /// </summary>
        public static void ReplaceRange<T>(this List<T> values, List<T> items)
        {
            if (values == null) return;

            values.Clear();

            if (items.IsNotEmpty()) values.AddRange(items);
        }

        /// <summary>
        /// An empty filter counts as "any". So does one that includes House, Townhouse and Unit
        /// together, whatever other categories it also holds.
        /// </summary>
        public static bool IsAnyPropertyType(this IList<PropertyCategory> value)
        {
            if (value.IsEmpty()) return true;
            if (value.Contains(PropertyCategory.House) &&
                value.Contains(PropertyCategory.Townhouse) &&
                value.Contains(PropertyCategory.Unit))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts an enumerable source to a safe dictionary (no error if duplicate key detected, only 1st item will go through)
        /// </summary>
        public static Dictionary<TKey, TSource> ToSafeDictionary<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var dictionary = new Dictionary<TKey, TSource>();

            // A null source or a null selector yields an empty dictionary, not an exception.
            if (source == null || keySelector == null) return dictionary;

            foreach (var item in source)
            {
                var itemKey = keySelector.Invoke(item);

                // Later duplicates are skipped, so for keys [a, b, a] the entry for a is the first
                // item. A null key still throws ArgumentNullException from Dictionary.
                if (dictionary.ContainsKey(itemKey)) continue;

                dictionary.Add(itemKey, item);
            }
            return dictionary;
        }
    }
}
