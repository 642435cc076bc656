/*
 * Frame updates for the decks and the waveform controls. WPF raises CompositionTarget.Rendering
 * more than once per frame; FrameUpdating is raised once per frame, when the rendering time has
 * moved on. It is attached to CompositionTarget.Rendering only while it has handlers, and handlers
 * may add or remove themselves while it is being raised.
 */
using System;
using System.Windows.Media;

namespace IxleLia.UI
{
    public static class CompositionTargetEx
    {
        private static EventHandler<RenderingEventArgs> _frameUpdating;
        private static TimeSpan _lastRenderingTime;

        public static event EventHandler<RenderingEventArgs> FrameUpdating
        {
            add
            {
                if (_frameUpdating == null)
                {
                    CompositionTarget.Rendering += HandleRendering;
                }
                _frameUpdating += value;
            }
            remove
            {
                _frameUpdating -= value;
                if (_frameUpdating == null)
                {
                    CompositionTarget.Rendering -= HandleRendering;
                }
            }
        }

        /// <summary>
        /// True while FrameUpdating is being raised.
        /// </summary>
        public static bool IsFrameUpdating { get; private set; }

        /// <summary>
        /// The rendering time of the last frame update.
        /// </summary>
        public static TimeSpan RenderingTime => _lastRenderingTime;

        private static void HandleRendering(object sender, EventArgs e)
        {
            var args = (RenderingEventArgs)e;
            if (args.RenderingTime == _lastRenderingTime)
            {
                return;
            }
            _lastRenderingTime = args.RenderingTime;

            var handler = _frameUpdating;
            if (handler == null)
            {
                return;
            }

            IsFrameUpdating = true;
            try
            {
                handler(sender, args);
            }
            finally
            {
                IsFrameUpdating = false;
            }
        }
    }
}
