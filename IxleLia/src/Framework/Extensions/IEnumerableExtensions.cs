/*
 * Extension methods over sequences: sorting by a property name or by a ranked list of keys,
 * comparing two sequences after sorting both by one key, and root-mean-square. Sequences can also
 * be run in chunks, either one at a time on a chosen scheduler or several at once under a
 * semaphore. The methods share no state; some enumerate their source more than once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace IxleLia.Framework.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Looks up the property descriptor once by exact-case name, then sorts by its boxed value
        /// with the default comparer.
        /// </summary>
        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> source, string propertyName)
        {
            var prop = TypeDescriptor.GetProperties(typeof (T)).Find(propertyName, false);
            return source.OrderBy(x => prop.GetValue(x));
        }

        public static IEnumerable<T> OrderByDescending<T>(this IEnumerable<T> source, string propertyName)
        {
            var prop = TypeDescriptor.GetProperties(typeof (T)).Find(propertyName, false);
            return source.OrderByDescending(x => prop.GetValue(x));
        }

        /// <summary>
        /// Sorts both sequences ascending by the key and compares them position by position, so
        /// input order does not matter: with key x =&gt; x, {3,1,2} and {1,2,3} give true. Both
        /// null gives true and one null gives false. Counts are checked first so the indexed lookup
        /// stays in range.
        /// </summary>
        public static bool AreEqualInOrder<T, TSortKey>(this IEnumerable<T> items, IEnumerable<T> compareItems, Func<T, TSortKey> sortKeySelector, Func<T, T, bool> comparer = null)
        {
            if (sortKeySelector == null)
            {
                throw new ArgumentNullException("sortKeySelector");
            }

            if (items == null)
            {
                return (compareItems == null);
            }

            if (compareItems == null)
            {
                return false;
            }

            if (items.Count() != compareItems.Count())
            {
                return false;
            }

            // Without a comparer, items are compared with Equals.
            if (comparer == null)
            {
                comparer = (item, compareItem) => {
                    return EqualityComparer<T>.Default.Equals(item, compareItem);
                };
            }

            var descendingItems = items.OrderBy(sortKeySelector);
            // Materialised so each item can be reached by index during the walk.
            var descendingCompareItems = compareItems.OrderBy(sortKeySelector).ToList();

            var result = true;
            var i = 0;
            foreach (var item in descendingItems)
            {
                if (!comparer(item, descendingCompareItems[i]))
                {
                    result = false;
                    break;
                }

                ++i;
            }

            return result;
        }

        public static IEnumerable<T> OrderByPriority<T, TSortKey>(
            this IEnumerable<T> items,
            Func<T, TSortKey> sortKeySelector,
            params TSortKey[] priorities
        )
        {
            // Ranks each item by its key's position in priorities: with [High, Low], High sorts
            // first, Low next, and Medium gets Int32.MaxValue and goes last. OrderBy is stable, so
            // unmatched items keep their relative order.
            return items.OrderBy(item => {
                var priority = Array.IndexOf(priorities, sortKeySelector(item));

                // If priority wasn't found, it is given the lowest priority
                return (priority >= 0)
                    ? priority
                    : Int32.MaxValue;
            });
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return (source == null)
                ? new T[] { }
                : source;
        }

        /// <summary>
        /// Enumerates the source twice, once to count it; an empty source gives Take(-1), which
        /// yields nothing.
        /// </summary>
        public static IEnumerable<T> TakeAllExceptLast<T>(this IEnumerable<T> items)
        {
            var itemsCount = items.Count();
            return items.Take(itemsCount - 1);
        }

		/// <summary>
		/// Square root of the mean of squares in one pass: {3, 4} gives sqrt(12.5), about 3.54; an
		/// empty sequence gives 0 instead of dividing by zero.
		/// </summary>
		public static double Rms(this IEnumerable<double> values)
		{
			var count = 0;
            double sumSquares = 0;
            foreach (var value in values)
            {
                ++count;
                sumSquares += value * value;
            }

            return (count > 0)
                ? Math.Sqrt(sumSquares / count)
                : 0;
		}

        /// <summary>
        /// Splits the sequence into consecutive lists of at most size items; only the last may be
        /// shorter. The source is read lazily, one slice at a time.
        /// </summary>
        public static IEnumerable<IList<T>> Slice<T>(this IEnumerable<T> items, int size)
        {
            var slice = new List<T>(size);
            foreach (var item in items)
            {
                slice.Add(item);
                if (slice.Count == size)
                {
                    yield return slice;
                    slice = new List<T>(size);
                }
            }

            if (slice.Count > 0)
            {
                yield return slice;
            }
        }

		/// <summary>
		/// Each chunk is awaited on the given scheduler before the next starts, so at most one
		/// chunk runs at a time.
		/// </summary>
		public static async Task ProcessInChunksAsync<T>(this IEnumerable<T> items, int chunkSize, TaskScheduler scheduler, Action<IList<T>> processChunk)
        {
            var chunks = items.Slice(chunkSize).ToList();
            foreach (var chunk in chunks)
            {
                await Task.Factory.StartNew(() => {
                    processChunk(chunk);
                    }, 
                    CancellationToken.None,
                    TaskCreationOptions.None,
                    scheduler
                );
            }
        }

        /// <summary>
        /// Runs up to maxCocurrentTasks chunks at once: with 3, the fourth chunk waits in WaitAsync
        /// until one of the first three releases its slot.
        /// </summary>
        public static async Task ProcessInChunksAsync<T>(this IEnumerable<T> items, int chunkSize, int maxCocurrentTasks, Func<IList<T>, Task> processChunkAsync)
        {
            var chunks = items.Slice(chunkSize).ToArray();

            var tasks = new List<Task>();
            var throttler = new SemaphoreSlim(maxCocurrentTasks);
            foreach (var chunk in chunks)
            {
                await throttler.WaitAsync();
                tasks.Add(
                    Task.Run(async () => {
                        try
                        {
                            await processChunkAsync(chunk);
                        }
                        finally
                        {
                            // Released in finally so a failing chunk still frees its slot; the
                            // failure surfaces from WhenAll.
                            throttler.Release();
                        }
                    })
                );
            }

            await Task.WhenAll(tasks.ToArray());
        }

        /// <summary>
        /// Appends the single item lazily after the source.
        /// </summary>
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> source, T item)
        {
            return source.Concat(Enumerable.Repeat(item, 1));
        }

    }
}
