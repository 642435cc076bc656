using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using IxleLia.Framework.Extensions;
using LANRAVAN.Logging.Feedback;

namespace IxleLia.UI
{
    /// <summary>
    /// The choice made in the error window: exit or report.
    /// </summary>
    public enum ErrorWindowResult
    {
        Exit,
        Report
    }

    /// <summary>
    /// The crash dialog. It runs on a thread of its own, so it uses no application resources. It
    /// shows what went wrong and lets the user add an email address and a description before the
    /// report is sent.
    /// </summary>
    public partial class ErrorWindow : Window
    {
        public ErrorWindow()
        {
            InitializeComponent();
        }

        public ErrorWindowResult Result { get; private set; } = ErrorWindowResult.Exit;

        /// <summary>
        /// What the user added to the report, or null when they chose to exit without it.
        /// </summary>
        public Feedback Feedback =>
            Result == ErrorWindowResult.Report
                ? new Feedback("Crash report", _emailTextBox.Text, _descriptionTextBox.Text)
                : null;

        public void SetException(Exception exception)
        {
            _messageText.Text = exception.Message;
        }

        private void Report_Click(object sender, RoutedEventArgs e)
        {
            Result = ErrorWindowResult.Report;
            Close();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Result = ErrorWindowResult.Exit;
            Close();
        }
    }
}
