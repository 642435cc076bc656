/*
 * List helpers that change or search an IList in place: bulk add and remove, picking a neighbour
 * of an item being removed, predicate and binary searches, ordered insertion and backward removal
 * by predicate. The binary search returns an index or the complement of the insertion point, and
 * InsertOrdered decodes that result.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxleLia.Framework.Extensions
{
    public static class IListExtensions
    {
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        public static void RemoveRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                list.Remove(item);
            }
        }

        /// <summary>
        /// Picks the item after itemRemoved, or the one before it if it is last: in [a, b, c], b
        /// gives c and c gives b. A lone item or an empty list gives default. An item not in the
        /// list has index -1, so a non-empty list gives its first item.
        /// </summary>
        public static T GetNextItemInListAfterRemovalOf<T>(this IList<T> list, T itemRemoved)
        {
            var currentIndex = list.IndexOf(itemRemoved);
            var result = default(T);

            if (currentIndex < list.Count - 1) {
                result = list[currentIndex + 1];
            }
            else if (currentIndex == list.Count - 1 && currentIndex > 0) {
                result = list[currentIndex - 1];
            }

            return result;
        }

        public static int IndexOf<T>(this IList<T> list, Func<T, bool> predicate)
        {
            for (var i = 0; i < list.Count; ++i)
            {
                if (predicate(list[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        public static object LastOrDefault(this IList list)
        {
            return ((list == null) || (list.Count == 0))
                ? null
                : list[list.Count - 1];
        }

        /// <summary>
        /// Binary search over a list sorted consistently with comparer, which takes the sought
        /// value first and a list item second. When nothing matches, it returns the complement of
        /// the insertion point: searching 5 in [1, 3, 7] ends with lower at 2 and returns ~2, which
        /// is -3.
        /// </summary>
        public static int BinarySearch<TItem, TSearch>(this IList<TItem> list, TSearch value, Func<TSearch, TItem, int> comparer)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            int lower = 0;
            int upper = list.Count - 1;

            while (lower <= upper)
            {
                // Computed this way so lower + upper cannot overflow.
                int middle = lower + (upper - lower) / 2;
                int comparisonResult = comparer(value, list[middle]);
                if (comparisonResult < 0)
                {
                    upper = middle - 1;
                }
                else if (comparisonResult > 0)
                {
                    lower = middle + 1;
                }
                else
                {
                    return middle;
                }
            }

            return ~lower;
        }

        public static int BinarySearch<TItem>(this IList<TItem> list, TItem value)
        {
            return BinarySearch(list, value, Comparer<TItem>.Default);
        }

        public static int BinarySearch<TItem>(this IList<TItem> list, TItem value, IComparer<TItem> comparer)
        {
            // Passes Compare as the delegate, so value is always the first argument.
            return BinarySearch(list, value, comparer.Compare);
        }

        /// <summary>
        /// Keeps the list sorted by sortBy. An equal key is inserted at the found position, ahead
        /// of that element. Otherwise ~index gives the insertion point, and a point past the end
        /// goes through Add.
        /// </summary>
        public static void InsertOrdered<T, TComparand>(this IList<T> list, T item, Func<T, TComparand> sortBy)
            where TComparand : IComparable
        {
            var index = list.BinarySearch(item, (i, target) => sortBy(i).CompareTo(sortBy(target)));
            if (index >= 0)
            {
                list.Insert(index, item);
            }
            else
            {
                var insertIndex = ~index;
                if (insertIndex >= list.Count)
                {
                    list.Add(item);
                }
                else
                {
                    list.Insert(insertIndex, item);
                }
            }
        }

        public static void RemoveWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            // Walks backward so a removal does not shift the indices still to be visited.
            for (var i = list.Count - 1; i >= 0; --i)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                }
            }
        }
    }
}
