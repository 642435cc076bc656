/*
 * Puts feedback calls onto a RequestQueue that survives restarts. Each Post method wraps its input
 * in a FeedbackWithType tagged Feedback, Exception or Crash. The queue's consumer thread later
 * picks the matching FeedbackServiceClient send method by that tag. The constructor starts the
 * queue with offline replay on, so reports saved at an earlier shutdown are sent again once this
 * instance exists.
 */
using System;
using LANRAVAN.Infrastructure.Settings;

namespace LANRAVAN.Logging.Feedback
{
    public class FeedbackClient
    {
        private RequestQueue<FeedbackWithType> _requestQueue;

        public FeedbackClient(FeedbackServiceClient client, IAppSettings appSettings)
        {
            // Each send is waited for, so a report that could not be delivered stays in the queue:
            // it is retried, and kept on disk at shutdown. The age offset is not used.
            _requestQueue = new RequestQueue<FeedbackWithType>(appSettings.OfflineRequestCachePath, (feedbackWithType, offsetFromRealTime) =>
            {
                if (feedbackWithType.FeedbackType == FeedbackWithType.FeedbackTypes.Crash)
                {
                    client.SendCrashFeedback(feedbackWithType.Exception, feedbackWithType.Feedback).Wait();
                    return;
                }

                if (feedbackWithType.FeedbackType == FeedbackWithType.FeedbackTypes.Exception)
                {
                    client.SendExceptionData(feedbackWithType.Exception, feedbackWithType.Feedback).Wait();
                    return;
                }

                // Any type other than Crash or Exception, that is Feedback, is sent as plain
                // feedback.
                client.SendFeedback(feedbackWithType.Feedback).Wait();
            });
            _requestQueue.Startup(true);
        }

        internal void PostFeedback(Feedback feedback)
        {
            _requestQueue.Post(new FeedbackWithType(FeedbackWithType.FeedbackTypes.Feedback, feedback));
        }

        internal void PostExceptionFeedback(Exception exception, Feedback feedback = null)
        {
            // The feedback may be null here; FeedbackWithType accepts that because the exception
            // is set.
            _requestQueue.Post(new FeedbackWithType(FeedbackWithType.FeedbackTypes.Exception, feedback, exception));
        }

        internal void PostExceptionFeedback(Exception exception, string feedbackMessage)
        {
            // Single-space subject and email, the same values Feedback uses for empty inputs.
            var feedback = new Feedback(" ", " ", feedbackMessage);
            _requestQueue.Post(new FeedbackWithType(FeedbackWithType.FeedbackTypes.Exception, feedback, exception));
        }

        internal void PostCrashFeedback(Exception exception, Feedback feedback = null)
        {
            _requestQueue.Post(new FeedbackWithType(FeedbackWithType.FeedbackTypes.Crash, feedback, exception));
        }

        /// <summary>
        /// The queue's Wait also completes adding, so any Post after this throws
        /// InvalidOperationException.
        /// </summary>
        internal void Wait(int timeoutMs)
        {
            _requestQueue.Wait(timeoutMs);
        }

        /// <summary>
        /// Shutdown writes unsent messages to the offline cache path. After that, a Post throws,
        /// because the blocking collection no longer accepts items.
        /// </summary>
        internal void Dispose()
        {
            _requestQueue.Shutdown();
        }

        /// <summary>
        /// The queue payload, and so also what is written to the offline store at shutdown.
        /// </summary>
        private class FeedbackWithType
        {
            public enum FeedbackTypes
            {
                Feedback,
                Exception,
                Crash
            }

            public FeedbackWithType(FeedbackTypes feedbackType, Feedback feedback = null, Exception exception = null)
            {
                // At least one of feedback and exception must be given.
                if (feedback == null && exception == null)
                {
                    throw new ArgumentNullException("Both feedback and exception cannot be null");
                }

                Feedback = feedback;
                FeedbackType = feedbackType;
                Exception = exception;
            }

            public Feedback Feedback { get; }

            public FeedbackTypes FeedbackType { get; }

            public Exception Exception { get; }
        }
    }
}
