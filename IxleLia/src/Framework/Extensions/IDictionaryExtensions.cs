/*
 * Looks up a key and falls back to a caller-given default for reference-type values.
 */
using System.Collections.Generic;

namespace IxleLia.Framework.Extensions
{
    public static class IDictionaryExtensions
    {
        /// <summary>
        /// Tries to find out the key and returns the specified value.  If no value is found the specified default value is returned.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="key">The key.</param>
        /// <param name="default">The default.</param>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue @default) where TValue: class
        {
            TValue value;
            // A null key throws from a Dictionary's TryGetValue.
            if (dictionary.TryGetValue(key, out value))
            {
                // A key present with a null value also yields the default: with {"a": null},
                // GetValueOrDefault("a", "x") returns "x", just as a missing key does.
                return value ?? @default;
            }
            else
            {
                // if value not found, return the default value
                return @default;
            }
        }
    }
}
