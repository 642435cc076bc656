/*
 * A narrow contract exposing only the handled-exception-with-message send; FeedbackService fulfils
 * it by queuing an Exception-type report.
 */
using System;

namespace LANRAVAN.Logging.Feedback
{
    public interface IFeedbackService
    {
        void SendHandledExceptionFeedback(Exception ex, string message);
    }
}
