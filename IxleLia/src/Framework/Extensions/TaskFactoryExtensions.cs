/*
 * Starting work on a given scheduler (Schedulers.AddFiles, Schedulers.Analysis, ...) without
 * naming a cancellation token or creation options.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxleLia.Framework.Extensions
{
    public static class TaskFactoryExtensions
    {
        public static Task StartNew(this TaskFactory factory, Action action, TaskScheduler scheduler)
        {
            return factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, scheduler);
        }

        public static Task<T> StartNew<T>(this TaskFactory factory, Func<T> function, TaskScheduler scheduler)
        {
            return factory.StartNew(function, CancellationToken.None, TaskCreationOptions.None, scheduler);
        }
    }
}
