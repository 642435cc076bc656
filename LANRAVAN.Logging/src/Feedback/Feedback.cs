/*
 * A user report whose subject, email and message are fixed at construction. Its Data dictionary
 * stays writable, and FeedbackServiceClient adds its entries to the sent text as "key: value"
 * lines.
 */
using System.Collections.Generic;

namespace LANRAVAN.Logging.Feedback
{
    public class Feedback
    {
        public string Subject
        {
            get;
        }

        public string EmailAddress
        {
            get;
        }

        public string FeedbackMessage
        {
            get;
        }

        public Dictionary<string, object> Data
        {
            get;
        }

        public Feedback(string subject, string emailAddress, string feedbackMessage)
        {
            // A null or empty subject or email becomes a single space; the message itself is kept
            // as given, even when null.
            Subject = string.IsNullOrEmpty(subject) ? " " : subject;
            EmailAddress = string.IsNullOrEmpty(emailAddress) ? " " : emailAddress;
            FeedbackMessage = feedbackMessage;
            Data = new Dictionary<string, object>();
        }
    }
}
