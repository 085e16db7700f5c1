/*
 * Extension methods that copy entries into a dictionary, either skipping keys that already exist
 * or adding strictly; TryAddRange routes each pair through the pair overload of TryAdd.
 */
using System.Collections.Generic;
using System.Linq;

namespace TorreLor.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// A null on either side is a silent no-op, and an existing key is skipped so the first
        /// value wins, e.g. {a:1} plus {a:2, b:3} gives {a:1, b:3}.
        /// </summary>
        public static void TryAddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> range)
        {
            if (dictionary == null || range == null) { return; }
            range.ToList().ForEach(x => dictionary.TryAdd(x));
        }

        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> range)
        {
            if (dictionary == null || range == null) { return; }
            // Unlike TryAddRange, a key already present makes Add throw, and pairs added before it
            // stay in the dictionary.
            range.ToList().ForEach(x => dictionary.Add(x));
        }

        public static void TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key)) { return; }
            dictionary.Add(key, value);
        }

        public static void TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, KeyValuePair<TKey, TValue> value)
        {
            if (dictionary.ContainsKey(value.Key)) { return; }
            dictionary.Add(value);
        }
    }
}
