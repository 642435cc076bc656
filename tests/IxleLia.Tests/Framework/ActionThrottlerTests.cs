using System;
using System.Collections.Concurrent;
using System.Threading;
using IxleLia.Framework.UI;
using Xunit;

namespace IxleLia.Tests.Framework
{
    /// <summary>
    /// The throttler's timer and the run it posts each need a thread-pool thread; while the other
    /// test classes hold the pool's threads, those come late, so the tests wait for the first run
    /// (up to a deadline) and then a few intervals more for any run that should not come.
    /// </summary>
    public class ActionThrottlerTests
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(50);
        private const int Deadline = 5000;

        [Fact]
        public void A_burst_of_requests_runs_only_the_last_action_once()
        {
            var runs = new ConcurrentQueue<string>();
            var throttler = new ActionThrottlerContainer(true).Create(Interval);

            throttler.Run(() => runs.Enqueue("first"));
            throttler.Run(() => runs.Enqueue("second"));
            throttler.Run(() => runs.Enqueue("last"));
            SpinWait.SpinUntil(() => !runs.IsEmpty, Deadline);
            Thread.Sleep(200);

            Assert.Equal(new[] { "last" }, runs);
            GC.KeepAlive(throttler);
        }

        [Fact]
        public void Requests_made_while_stopped_wait_for_StartAll()
        {
            var runs = 0;
            var container = new ActionThrottlerContainer(false);
            var throttler = container.Create(Interval);

            throttler.Run(() => Interlocked.Increment(ref runs));
            Thread.Sleep(200);
            Assert.Equal(0, runs);

            container.StartAll();
            SpinWait.SpinUntil(() => Volatile.Read(ref runs) > 0, Deadline);
            Thread.Sleep(200);
            Assert.Equal(1, runs);
            GC.KeepAlive(throttler);
        }
    }
}
