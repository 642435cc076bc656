using System;
using IxleLia.Helpers;

namespace IxleLia.Audio
{
    using DirectShowLib;

    public static class IMediaSeekingExtensions
    {
        /// <summary>
        /// Both values are converted to reference time and returned as a TimeSpan.
        /// </summary>
        public static TimeSpan GetDuration(this IMediaSeeking mediaSeeking)
        {
            var result = 0L;
            DsError.ThrowExceptionForHR(mediaSeeking.GetDuration(out result));
            return mediaSeeking.AsTimeSpan(result);
        }

        public static TimeSpan GetCurrentPosition(this IMediaSeeking mediaSeeking)
        {
            var result = 0L;
            DsError.ThrowExceptionForHR(mediaSeeking.GetCurrentPosition(out result));
            return mediaSeeking.AsTimeSpan(result);
        }

        public static TimeSpan AsTimeSpan(this IMediaSeeking mediaSeeking, long value)
        {
            var newValue = 0L;
            DsError.ThrowExceptionForHR(mediaSeeking.ConvertTimeFormat(out newValue, TimeFormat.MediaTime, value, null));
            // Reference time counts in 100-nanosecond units, so 10,000,000 units make one second;
            // for example 25,000,000 becomes 2.5 s.
            return TimeSpanHelper.GetPreciseTimeSpanFromSeconds(newValue/10000000.0);
        }
    }
}
