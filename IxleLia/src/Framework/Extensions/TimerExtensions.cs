/*
 * Restarts a timer's interval from now.
 */
using System.Timers;

namespace IxleLia.Framework.Extensions
{
    public static class TimerExtensions
    {
        public static void Reset(this Timer timer)
        {
            timer.Stop();
            timer.Start();
        }
    }
}
