/*
 * A task scheduler that runs its tasks on a WPF dispatcher at a fixed priority, so work started
 * from any thread can be continued on the UI thread without blocking it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace System.Threading.Tasks.Schedulers
{
    public class DispatcherTaskScheduler : TaskScheduler
    {
        private readonly Dispatcher _dispatcher;
        private readonly DispatcherPriority _priority;

        public DispatcherTaskScheduler(Dispatcher dispatcher, DispatcherPriority priority)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            _priority = priority;
        }

        public override int MaximumConcurrencyLevel => 1;

        protected override void QueueTask(Task task)
        {
            _dispatcher.BeginInvoke(_priority, new Action(() => TryExecuteTask(task)));
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Only the dispatcher's own thread may run a task in place.
            return _dispatcher.CheckAccess() && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            // Queued tasks live in the dispatcher's queue, which cannot be listed.
            return Enumerable.Empty<Task>();
        }
    }
}
