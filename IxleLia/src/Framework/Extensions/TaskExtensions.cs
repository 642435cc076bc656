/*
 * Task helpers: retrying an operation, wrapping a task as an operation progress source for the
 * progress dialog, and running a handler only when a task fails.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxleLia.Framework.UI;

namespace IxleLia.Framework.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the operation up to attempts times, waiting delay between attempts, as long as
        /// shouldRetry accepts the exception of the failed attempt. The last failure is the
        /// result.
        /// </summary>
        public static async Task<T> Retry<T>(Func<Task<T>> operation, int attempts, TimeSpan delay, Func<Exception, bool> shouldRetry)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return await operation().ConfigureAwait(false);
                }
                catch (Exception ex) when (attempt < attempts && shouldRetry(ex))
                {
                }

                await Task.Delay(delay).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The source completes when the task ends, however it ends. With a token source the
        /// operation can be cancelled from the progress dialog.
        /// </summary>
        public static IOperationProgressSource ToOperationProgressSource(this Task task, string operationName, CancellationTokenSource cancellationTokenSource = null)
        {
            var source = new OperationProgressSource(cancellationTokenSource)
            {
                OperationName = operationName
            };
            task.ContinueWith(t => source.SetCompleted(), TaskContinuationOptions.ExecuteSynchronously);
            return source;
        }

        /// <summary>
        /// Runs the action once the task has ended, however it ended, and then gives the task's
        /// own result or failure.
        /// </summary>
        public static Task<T> Then<T>(this Task<T> task, Action<Task<T>> action)
        {
            return task.ContinueWith(t =>
            {
                action(t);
                return t;
            }, TaskContinuationOptions.ExecuteSynchronously).Unwrap();
        }

        public static Task OnError(this Task task, Action<Task> errorHandler, TaskScheduler scheduler)
        {
            return task.ContinueWith(errorHandler, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, scheduler);
        }
    }
}
