/*
 * Clamping, tolerance comparison and snapping to a multiple of a unit by dividing, rounding and
 * multiplying back.
 */
using System;

namespace IxleLia.Framework.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Ensures a double is between a range.
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            // If min exceeds max the result is always max: Clamp(5, 10, 3) gives Max(5, 10) = 10,
            // then Min(10, 3) = 3.
            return Math.Min(Math.Max(value, min), max);
        }

        /// <summary>
        /// Determines whether a double is close to another double within a tolerance.
        /// </summary>
        public static bool IsCloseTo(this double value, double comparand, double tolerance = 1e-9)
        {
            // The comparison is strict, and NaN on either side is never close.
            return Math.Abs(value - comparand) < tolerance;
        }

        /// <summary>
        /// Determines if a double value is NaN.
        /// </summary>
        public static bool IsNaN(this double value)
        {
            return Double.IsNaN(value);
        }

        /// <summary>
        /// Rounds double to the nearest multiple of unit.
        /// </summary>
        public static double RoundToNearestMultiple(this double value, double unit)
        {
            // Midpoints go away from zero: 7.5 with unit 5 is 1.5, rounded to 2, giving 10, and
            // -7.5 gives -10.
            return Math.Round(value / unit, MidpointRounding.AwayFromZero) * unit;
        }

        /// <summary>
        /// Rounds double down to the largest multiple of unit that is not larger than the specified value.
        /// </summary>
        public static double RoundToSmallestMultiple(this double value, double unit)
        {
            return Math.Floor(value / unit) * unit;
        }

        public static double RoundToNextMultiple(this double value, double unit)
        {
            // Exact multiples stay put; 7 with unit 5 is 1.4, ceiling 2, giving 10.
            return Math.Ceiling(value / unit) * unit;
        }
    }
}
