/*
 * Gives the interval between two pitches in cents, e.g. 880 over 440 gives 1200.
 */
using System;

namespace IxleLia.Extensions
{
    public static class MusicExtensions
    {
        public static double DifferenceInCents(this double firstPitch, double secondPitch) => 1200 * Math.Log(firstPitch / secondPitch, 2);
    }
}
