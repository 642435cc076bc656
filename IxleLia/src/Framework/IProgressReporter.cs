/*
 * Internal progress source: holds Progress and raises ProgressChanged through
 * ReportProgressChanged.
 */
using System;
using System.ComponentModel;

namespace IxleLia.Framework
{
   internal interface IProgressReporter
    {
        int Progress { get; }

        void ReportProgressChanged(int progress);

        event EventHandler<ProgressChangedEventArgs> ProgressChanged;
    }
}
