/*
 * Collapses bursts of requests into one run: Run stores the action and, if no run is pending,
 * schedules one after the interval; when it comes due only the last stored action runs, once.
 * The action runs on the synchronization context of the thread that called Run (the UI thread for
 * view models), or on a thread-pool thread when there is none. While stopped, requests are kept
 * and the last one is scheduled when the throttler is started.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxleLia.Framework.UI
{
    public class ActionThrottler
    {
        private readonly object _lock = new object();
        private readonly TimeSpan _interval;
        private Func<Task> _pendingAction;
        private SynchronizationContext _pendingContext;
        private Timer _timer;
        private bool _isStarted;

        public ActionThrottler(TimeSpan interval, bool isStarted)
        {
            _interval = interval;
            _isStarted = isStarted;
        }

        public void Run(Action action)
        {
            Run(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        public void Run(Func<Task> action)
        {
            lock (_lock)
            {
                _pendingAction = action;
                _pendingContext = SynchronizationContext.Current;
                ScheduleIfNeeded();
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                _isStarted = true;
                ScheduleIfNeeded();
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _isStarted = false;
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void ScheduleIfNeeded()
        {
            if (_isStarted && _timer == null && _pendingAction != null)
            {
                _timer = new Timer(HandleTimerElapsed, null, _interval, Timeout.InfiniteTimeSpan);
            }
        }

        private void HandleTimerElapsed(object state)
        {
            Func<Task> action;
            SynchronizationContext context;
            lock (_lock)
            {
                // A Stop that raced with the timer wins; the request stays pending.
                if (!_isStarted || _timer == null)
                {
                    return;
                }

                _timer.Dispose();
                _timer = null;
                action = _pendingAction;
                context = _pendingContext;
                _pendingAction = null;
                _pendingContext = null;
            }

            if (action == null)
            {
                return;
            }

            if (context != null)
            {
                context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
