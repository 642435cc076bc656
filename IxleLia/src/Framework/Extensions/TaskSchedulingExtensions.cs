/*
 * Hands a task's result on through a given scheduler, e.g. the UI thread's at a chosen priority,
 * so the code awaiting it runs after that scheduler has taken it up.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IxleLia.Framework.Extensions
{
    public static class TaskSchedulingExtensions
    {
        /// <summary>
        /// The returned task ends with the task's result, or its exception, once the scheduler has
        /// run the hand-over.
        /// </summary>
        public static Task<T> ScheduleAwait<T>(this Task<T> task, TaskScheduler scheduler)
        {
            return task.ContinueWith(t => t.GetAwaiter().GetResult(), CancellationToken.None, TaskContinuationOptions.None, scheduler);
        }
    }
}
