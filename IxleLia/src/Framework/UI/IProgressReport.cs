/*
 * Progress value with an event raised when it changes.
 */
using System;

namespace IxleLia.Framework.UI
{
    public interface IProgressReport
    {
        int Progress { get; }
        event EventHandler<EventArgs> ProgressChanged;
    }
}
