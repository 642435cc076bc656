/*
 * Creates the throttlers of a view model and starts or stops them together, typically on view
 * load and unload.
 */
using System;
using System.Collections.Generic;

namespace IxleLia.Framework.UI
{
    public class ActionThrottlerContainer
    {
        private readonly List<ActionThrottler> _throttlers = new List<ActionThrottler>();
        private bool _isStarted;

        /// <param name="isStarted">Whether the throttlers run requests right away, or only after StartAll.</param>
        public ActionThrottlerContainer(bool isStarted)
        {
            _isStarted = isStarted;
        }

        public ActionThrottler Create(TimeSpan interval)
        {
            var throttler = new ActionThrottler(interval, _isStarted);
            _throttlers.Add(throttler);
            return throttler;
        }

        public void StartAll()
        {
            _isStarted = true;
            _throttlers.ForEach(t => t.Start());
        }

        public void StopAll()
        {
            _isStarted = false;
            _throttlers.ForEach(t => t.Stop());
        }
    }
}
