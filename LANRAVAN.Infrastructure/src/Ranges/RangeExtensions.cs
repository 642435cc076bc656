/*
 * Merges overlapping or touching ranges into continuous ones.
 */
using System.Collections.Generic;
using System.Linq;

namespace LANRAVAN.Infrastructure.Ranges
{
    public static class RangeExtensions
    {
        public static List<TRange> GetContinuousRanges<TRange,T>(this IEnumerable<TRange> ranges)
            where TRange : Range<T,T> where T : System.IComparable<T>
        {
            // Sorts by Minimum; an empty input throws at First.
            var ordered = ranges.OrderBy(t => t.Minimum).ToList();
            var currentRange = ordered.First();

            var continuousList = new List<TRange> { currentRange };
            foreach (var range in ordered)
            {
                // A new range starts only when its Minimum is strictly past the current Maximum,
                // so [0,5] and [5,8] merge into [0,8].
                if (range.Minimum.CompareTo(currentRange.Maximum) > 0)
                {
                    currentRange = range;
                    continuousList.Add(currentRange);
                }
                else if (range.Maximum.CompareTo(currentRange.Maximum) > 0)
                {
                    // Replaces the last entry with a wider copy built by Create; the input ranges
                    // are not modified.
                    continuousList[continuousList.Count - 1] = currentRange = (TRange)currentRange.Create(currentRange.Minimum, range.Maximum);
                }
            }

            return continuousList;
        }
    }
}
