/*
 * Stores a value under a key in any dictionary, overwriting an existing entry where Add would
 * throw on the duplicate.
 */
using System.Collections.Generic;

namespace PelteVan
{
    internal static class Extensions
    {
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                dictionary[key] = value;
            else
                dictionary.Add(key, value);
        }
    }
}
