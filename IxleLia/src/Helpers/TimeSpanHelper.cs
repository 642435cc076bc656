/*
 * Turns seconds into a TimeSpan to the tick. TimeSpan.FromSeconds rounds to whole milliseconds
 * on .NET Framework, which moves beat and cue positions by up to half a millisecond.
 */
using System;

namespace IxleLia.Helpers
{
    public static class TimeSpanHelper
    {
        /// <summary>
        /// Rounds to the nearest tick (100 ns), e.g. 1.2345678 s gives 12,345,678 ticks.
        /// </summary>
        public static TimeSpan GetPreciseTimeSpanFromSeconds(this double seconds)
        {
            return TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
        }
    }
}
