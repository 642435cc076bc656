/*
 * Shows a modal dialog for an operation progress source, with a progress bar, a cancel command and
 * a minutes-left estimate. Source events may come from a worker thread, so the handlers marshal
 * updates and closing onto the window's dispatcher. The first progress update records a baseline
 * time and value. Later updates estimate the remaining time from the average rate since that
 * baseline, and the estimate is never allowed to rise.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxleLia.Framework.Conditions;
using IxleLia.UI.Controls;

namespace IxleLia.Framework.UI
{
    /// <summary>
    /// Interaction logic for OperationProgressWindow.xaml
    /// </summary>
    public partial class OperationProgressWindow : DialogWindow
    {
        private ICommand _cancelCommand;
        private DateTimeOffset? _operationStartTime;
        private int _firstProgressMeasurement;
        /// <summary>
        /// Starts at the largest double, so the first estimate always passes the Math.Min in
        /// EstimateTimeRemaining.
        /// </summary>
        private double _previousEstimate = 1.7976931348623157E+308;

        public OperationProgressWindow()
        {
            this.InitializeComponent();
            // Completion can arrive before the window has loaded; checking on Loaded closes the
            // window in that case.
            this.Loaded += (a, b) => this.CloseIfNecessary();
        }

        public IOperationProgressSource OperationProgressSource { get; private set; }

        public ICommand Cancel
        {
            get
            {
                if (this._cancelCommand == null)
                {
                    // The command can execute only while the source supports cancellation.
                    this._cancelCommand = new ActionInvokingCommand(param => OperationProgressSource.Cancel(), Condition.FromFunction(() => this.OperationProgressSource.SupportsCancellation));
                }
                return this._cancelCommand;
            }
        }

        public void ShowProgressModally(IOperationProgressSource progressSource)
        {
            OperationProgressSource = progressSource;
            OperationProgressSource.IsCompletedChanged += (a, b) => Dispatcher.BeginInvoke(new Action(CloseIfNecessary));
            // An operation that has already completed shows no dialog at all.
            if (progressSource.IsCompleted)
            {
                return;
            }
            if (OperationProgressSource.ReportsProgress)
            {
                this._progressBar.IsIndeterminate = false;
                OperationProgressSource.ProgressChanged += (a, b) => Dispatcher.BeginInvoke(new Action(UpdateProgress));
                // Called once before ShowDialog so the bar shows the starting value and the
                // baseline for the estimate is taken.
                UpdateProgress();
            }
            ShowDialog();
        }

        private void UpdateProgress()
        {
            _progressBar.Value = OperationProgressSource.Progress;
            if (!_operationStartTime.HasValue)
            {
                this._operationStartTime = DateTimeOffset.Now;
                _firstProgressMeasurement = OperationProgressSource.Progress;
            }
            else
            {
                double? timeRemaining = EstimateTimeRemaining();
                if (timeRemaining.HasValue)
                {
                    string formattedTimeRemaining = FormatTimeRemaining(timeRemaining.Value);
                    _timeRemainingLabel.Text = formattedTimeRemaining;
                    _timeRemainingLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    _timeRemainingLabel.Visibility = Visibility.Hidden;
                }
            }
        }

        private string FormatTimeRemaining(double timeRemaining)
        {
            if (timeRemaining >= 1.0)
            {
                // Adds one before flooring, so an estimate of 7.0 minutes reads 8 minutes left and
                // 1.2 reads 2; anything under one minute reads less than a minute.
                return $"{Math.Floor(timeRemaining + 1.0):0} minutes left";
            }
            return "less than a minute left";
        }

        private double? EstimateTimeRemaining()
        {
            double timeElapsed = (DateTimeOffset.Now - _operationStartTime.Value).TotalMinutes;
            // Example: a baseline of 10 at the start and 30 after 2 minutes gives a rate of 10 per
            // minute, and (100 - 30) / 10 = 7 minutes left. With no gain since the baseline the
            // rate is zero and no estimate is shown.
            double progressPerMinute = (OperationProgressSource.Progress - _firstProgressMeasurement) / timeElapsed;
            if (progressPerMinute > 0.0)
            {
                double minutesRemaining = Math.Min((100 - OperationProgressSource.Progress) / progressPerMinute, _previousEstimate);
                _previousEstimate = minutesRemaining;
                return minutesRemaining;
            }
            return null;
        }

        private void CloseIfNecessary()
        {
            if (OperationProgressSource.IsCompleted)
            {
                Close();
            }
        }
    }
}
