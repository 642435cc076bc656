/*
 * Base class of progress reporters for operations made of numbered steps. Subclasses name the
 * number of steps and the first step and report each change through ReportProgressChanged, which
 * keeps the latest report as CurrentProgress and raises ProgressChanged.
 */
using System;

namespace IxleLia.Framework.ProgressReporting
{
    public abstract class SteppedProgressReporter
    {
        public event EventHandler<Progress> ProgressChanged;

        public abstract int TotalSteps { get; }

        public abstract string InitialStepDescription { get; }

        public Progress CurrentProgress { get; private set; }

        protected void ReportProgressChanged(Progress progress)
        {
            CurrentProgress = progress;
            ProgressChanged?.Invoke(this, progress);
        }
    }
}
