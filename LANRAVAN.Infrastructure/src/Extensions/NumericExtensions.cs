using System;
using System.Collections.Generic;

namespace LANRAVAN.Infrastructure.Extensions
{
    public static class NumericExtensions
    {
        /// <summary>
        /// MIDI note numbers run from 0 to 127.
        /// </summary>
        public static bool IsInMIDIRange(this int value)
        {
            return value >= 0 && value <= 127;
        }

        /// <summary>
        /// The value nearest to <paramref name="target"/>; the first one wins a tie.
        /// </summary>
        public static int ClosestTo(this IEnumerable<int> values, int target)
        {
            return values.ClosestToWithDistance(target).Item1;
        }

        /// <summary>
        /// The value nearest to <paramref name="target"/> (Item1) and its distance (Item2).
        /// </summary>
        public static Tuple<int, int> ClosestToWithDistance(this IEnumerable<int> values, int target)
        {
            Tuple<int, int> closest = null;
            foreach (var value in values)
            {
                var distance = Math.Abs(value - target);
                if (closest == null || distance < closest.Item2)
                    closest = Tuple.Create(value, distance);
            }

            if (closest == null)
                throw new InvalidOperationException("Sequence contains no elements");
            return closest;
        }
    }
}
