// Stand-in for ParallelExtensionsExtras (LimitedConcurrencyLevelTaskScheduler): runs queued tasks
// on thread-pool threads, never more than the given number at once, in the order they were queued.
using System.Collections.Generic;
using System.Linq;

namespace System.Threading.Tasks.Schedulers
{
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        [ThreadStatic]
        private static bool _currentThreadIsProcessingItems;

        private readonly LinkedList<Task> _tasks = new LinkedList<Task>();
        private readonly int _maxDegreeOfParallelism;
        private int _runningWorkers;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
        }

        public override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        protected override void QueueTask(Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_runningWorkers >= _maxDegreeOfParallelism)
                    return;
                _runningWorkers++;
            }
            ThreadPool.UnsafeQueueUserWorkItem(_ => RunQueuedTasks(), null);
        }

        /// <summary>
        /// A worker takes tasks until the queue is empty, then gives its slot back.
        /// </summary>
        private void RunQueuedTasks()
        {
            _currentThreadIsProcessingItems = true;
            try
            {
                while (true)
                {
                    Task task;
                    lock (_tasks)
                    {
                        if (_tasks.Count == 0)
                        {
                            _runningWorkers--;
                            return;
                        }
                        task = _tasks.First.Value;
                        _tasks.RemoveFirst();
                    }
                    TryExecuteTask(task);
                }
            }
            finally
            {
                _currentThreadIsProcessingItems = false;
            }
        }

        /// <summary>
        /// Inlining is allowed only on a thread that already runs this scheduler's tasks, so the
        /// limit holds.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (!_currentThreadIsProcessingItems)
                return false;
            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;
            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (_tasks)
                return _tasks.Remove(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_tasks)
                return _tasks.ToArray();
        }
    }
}
