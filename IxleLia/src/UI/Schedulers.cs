/*
 * The task schedulers shared by the whole program. App.InitialiseSchedulers fills them on the UI
 * thread at start-up, after the container is built and before the initialisation tasks run.
 */
using System.Threading.Tasks;

namespace IxleLia.UI
{
    public static class Schedulers
    {
        /// <summary>The UI thread, at background priority.</summary>
        public static TaskScheduler UIThreadLowPriority { get; set; }

        /// <summary>The UI thread's synchronization context.</summary>
        public static TaskScheduler UIThread { get; set; }

        /// <summary>The UI thread, at send priority.</summary>
        public static TaskScheduler HighPriorityUIThread { get; set; }

        /// <summary>Database writes, one at a time.</summary>
        public static TaskScheduler DatabaseUpdate { get; set; }

        /// <summary>Song analysis, several at a time.</summary>
        public static TaskScheduler Analysis { get; set; }

        public static TaskScheduler WaveformRender { get; set; }

        /// <summary>Adding files to the library, one at a time.</summary>
        public static TaskScheduler AddFiles { get; set; }
    }
}
