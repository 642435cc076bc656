/*
 * Progress of a single operation as a percentage, reported by the worker and raised as
 * ProgressChanged on the worker's thread.
 */
using System;
using System.ComponentModel;

namespace IxleLia.Framework.ProgressReporting
{
    public class ProgressReporter : IProgressReporter
    {
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public int Progress { get; private set; }

        public void ReportProgressChanged(int progress)
        {
            Progress = progress;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress, null));
        }
    }
}
