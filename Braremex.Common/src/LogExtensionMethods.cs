/*
 * Adds an insert-or-replace helper to any IDictionary, which Log uses to copy event properties
 * without duplicate-key exceptions.
 */
namespace Braremex.Common
{
    using System.Collections.Generic;

    public static class LogExtensionMethods
    {
        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary.Add(key, value);
            }
        }
    }
}
