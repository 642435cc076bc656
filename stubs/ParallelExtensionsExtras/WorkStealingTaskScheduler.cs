// Stand-in for ParallelExtensionsExtras (WorkStealingTaskScheduler): a fixed set of dedicated
// background threads. Tasks queued from one of these threads go to that thread's own queue, which
// it runs newest first; tasks queued from elsewhere go to a shared queue. An idle thread takes from
// the shared queue, then steals the oldest task of another thread.
using System.Collections.Generic;
using System.Linq;

namespace System.Threading.Tasks.Schedulers
{
    public sealed class WorkStealingTaskScheduler : TaskScheduler, IDisposable
    {
        // Set on this scheduler's own threads only.
        private readonly ThreadLocal<LinkedList<Task>> _localQueue = new ThreadLocal<LinkedList<Task>>();
        private readonly object _lock = new object();
        private readonly LinkedList<Task> _sharedQueue = new LinkedList<Task>();
        private readonly List<LinkedList<Task>> _localQueues = new List<LinkedList<Task>>();
        private readonly Thread[] _threads;
        private bool _disposed;

        public WorkStealingTaskScheduler(int concurrencyLevel)
        {
            if (concurrencyLevel < 1)
                throw new ArgumentOutOfRangeException(nameof(concurrencyLevel));
            _threads = new Thread[concurrencyLevel];
            for (int i = 0; i < concurrencyLevel; i++)
            {
                _threads[i] = new Thread(RunWorker) { IsBackground = true, Name = "WorkStealingTaskScheduler " + i };
                _threads[i].Start();
            }
        }

        public override int MaximumConcurrencyLevel => _threads.Length;

        protected override void QueueTask(Task task)
        {
            lock (_lock)
            {
                if (_disposed)
                    throw new ObjectDisposedException(nameof(WorkStealingTaskScheduler));
                if (_localQueue.Value != null && (task.CreationOptions & TaskCreationOptions.PreferFairness) == 0)
                    _localQueue.Value.AddLast(task);
                else
                    _sharedQueue.AddLast(task);
                Monitor.Pulse(_lock);
            }
        }

        private void RunWorker()
        {
            var local = new LinkedList<Task>();
            _localQueue.Value = local;
            lock (_lock)
                _localQueues.Add(local);

            while (true)
            {
                Task task;
                lock (_lock)
                {
                    while ((task = TakeNext(local)) == null)
                    {
                        if (_disposed)
                            return;
                        Monitor.Wait(_lock);
                    }
                }
                TryExecuteTask(task);
            }
        }

        /// <summary>
        /// Called under the lock: own newest task, then the shared queue, then another thread's
        /// oldest task.
        /// </summary>
        private Task TakeNext(LinkedList<Task> local)
        {
            if (local.Count > 0)
            {
                var task = local.Last.Value;
                local.RemoveLast();
                return task;
            }
            if (_sharedQueue.Count > 0)
            {
                var task = _sharedQueue.First.Value;
                _sharedQueue.RemoveFirst();
                return task;
            }
            foreach (var other in _localQueues)
            {
                if (other.Count > 0)
                {
                    var task = other.First.Value;
                    other.RemoveFirst();
                    return task;
                }
            }
            return null;
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            if (_localQueue.Value == null)
                return false;
            if (taskWasPreviouslyQueued && !TryDequeue(task))
                return false;
            return TryExecuteTask(task);
        }

        protected override bool TryDequeue(Task task)
        {
            lock (_lock)
                return _sharedQueue.Remove(task) || _localQueues.Any(queue => queue.Remove(task));
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            lock (_lock)
                return _sharedQueue.Concat(_localQueues.SelectMany(queue => queue)).ToArray();
        }

        /// <summary>
        /// The threads finish the tasks already queued, then end.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                Monitor.PulseAll(_lock);
            }
        }
    }
}
