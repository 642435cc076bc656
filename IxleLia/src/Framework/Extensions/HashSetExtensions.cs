/*
 * Adds or removes items one at a time; items already present on add or absent on remove are
 * skipped without error, since HashSet Add and Remove just return false.
 */
using System.Collections.Generic;

namespace IxleLia.Framework.Extensions
{
    public static class HashSetExtensions
    {
        public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                set.Add(item);
            }
        }

        public static void RemoveRange<T>(this HashSet<T> set, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                set.Remove(item);
            }
        }
    }
}
