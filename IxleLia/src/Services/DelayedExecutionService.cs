/*
 * Runs an action once after a delay given in seconds, on a thread-pool thread.
 */
using System;
using System.Threading.Tasks;

namespace IxleLia.Services
{
    public static class DelayedExecutionService
    {
        public static void DelayedExecute(Action action, int delayInSeconds)
        {
            Task.Delay(TimeSpan.FromSeconds(delayInSeconds)).ContinueWith(t => action());
        }
    }
}
