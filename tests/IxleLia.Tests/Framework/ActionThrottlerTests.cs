using System;
using System.Collections.Concurrent;
using System.Threading;
using IxleLia.Framework.UI;
using Xunit;

namespace IxleLia.Tests.Framework
{
    public class ActionThrottlerTests
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(50);

        [Fact]
        public void A_burst_of_requests_runs_only_the_last_action_once()
        {
            var runs = new ConcurrentQueue<string>();
            var throttler = new ActionThrottlerContainer(true).Create(Interval);

            throttler.Run(() => runs.Enqueue("first"));
            throttler.Run(() => runs.Enqueue("second"));
            throttler.Run(() => runs.Enqueue("last"));
            Thread.Sleep(400);

            Assert.Equal(new[] { "last" }, runs);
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
            Thread.Sleep(400);
            Assert.Equal(1, runs);
        }
    }
}
