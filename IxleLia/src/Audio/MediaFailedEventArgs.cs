using System;

namespace IxleLia.Audio
{
    /// <summary>
    /// Carries the exception that caused a media failure to event handlers.
    /// </summary>
    public class MediaFailedEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        public MediaFailedEventArgs(Exception ex)
        {
            this.Exception = ex;
        }
    }
}
