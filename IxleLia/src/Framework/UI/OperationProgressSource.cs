/*
 * Lets a background operation report progress and completion, and optionally be cancelled, to
 * observers such as a progress dialog. The worker calls ReportProgress and SetCompleted, which
 * store the value and raise ProgressChanged or IsCompletedChanged on the worker's own thread.
 * Cancellation is available only when SupportsCancellation is true. That happens either by passing
 * a CancellationTokenSource to the constructor or by setting the property, in which case a token
 * source is created on first use.
 */
using System;
using System.Threading;

namespace IxleLia.Framework.UI
{
    public class OperationProgressSource : IOperationProgressSource, IProgressReport
    {
        public event EventHandler<EventArgs> IsCompletedChanged;
        public event EventHandler<EventArgs> ProgressChanged;

        /// <summary>
        /// Volatile so that values written by the worker thread are seen by readers on the UI
        /// thread.
        /// </summary>
        volatile bool _isCompleted;
        volatile int _progress;
        private bool _supportsCancellation;
        private CancellationTokenSource _cancellationTokenSource;

        public OperationProgressSource()
            : this(null)
        {
        }

        public CancellationToken GetCancellationToken()
        {
            EnsureCancellationTokenSourceIsCreated();
            return this._cancellationTokenSource.Token;
        }

        /// <summary>
        /// Shared guard for GetCancellationToken and Cancel: it throws unless cancellation is
        /// supported, then creates the token source lazily so both use the same one.
        /// </summary>
        void EnsureCancellationTokenSourceIsCreated()
        {
            if (!this.SupportsCancellation)
            {
                throw new InvalidOperationException("The Cancellation Token can only be obtained if SupportsCancellation is true.");
            }

            if (null == this._cancellationTokenSource)
            {
                Interlocked.CompareExchange(ref _cancellationTokenSource, new CancellationTokenSource(), null);
            }
        }

        /// <summary>
        /// A non-null source turns cancellation support on and is used for tokens and Cancel; null
        /// leaves cancellation off.
        /// </summary>
        public OperationProgressSource(CancellationTokenSource cts)
        {
            if (cts != null)
            {
                SupportsCancellation = true;
                _cancellationTokenSource = cts;
            }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
            // Each call to SetCompleted raises IsCompletedChanged again, even when the operation
            // is already completed.
            private set
            {
                _isCompleted = value;
                InvokeIsCompletedChanged();
            }
        }
        public string OperationName { get; set; }
        public bool ReportsProgress { get; set; }
        public bool SupportsCancellation
        {
            get
            {
                return this._supportsCancellation;
            }
            set
            {
                _supportsCancellation = value;
            }
        }

        public void Cancel()
        {
            EnsureCancellationTokenSourceIsCreated();
            this._cancellationTokenSource.Cancel();
        }

        public int Progress
        {
            // Reading progress throws InvalidOperationException unless ReportsProgress is true,
            // the same rule ReportProgress enforces.
            get { EnsureProgressReportingIsEnabled(); return _progress; }
            private set
            {
                _progress = value;
                InvokeProgressChanged();
            }
        }

        public void SetCompleted()
        {
            IsCompleted = true;
        }

        public void ReportProgress(int progress)
        {
            EnsureProgressReportingIsEnabled();
            Progress = progress;
        }

        private void InvokeIsCompletedChanged()
        {
            var eh = IsCompletedChanged;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        private void InvokeProgressChanged()
        {
            var eh = ProgressChanged;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        private void EnsureProgressReportingIsEnabled()
        {
            if (!ReportsProgress)
            {
                throw new InvalidOperationException("This source is not configured to report progress.");
            }
        }
    }
}
