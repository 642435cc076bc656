/*
 * A public front over FeedbackClient. Each Send method forwards to the matching Post call, so it
 * only queues the report and returns at once. The constructor stores the newest instance in a
 * static field and subscribes to AppDomain.DomainUnload. When the domain unloads, the client is
 * disposed and its queue saves unsent reports to disk. Callers can use Wait and DisposeClient to
 * drain or save the queue earlier.
 */
using System;
using LANRAVAN.Infrastructure.Settings;

namespace LANRAVAN.Logging.Feedback
{
    /// <summary>
    /// The exposed Feedback service, created to provide an abstraction for other components to use
    /// The purpose of this class was to was to Only allow one instance to be created, this is no longer the case
    /// </summary>
    public class FeedbackService : IFeedbackService
    {
        private readonly FeedbackClient _feedbackClient;
        private readonly IUserSettings _userSettings;
        private readonly ApplicationInfo _applicationInfo;

        /// <summary>
        /// Each new FeedbackService replaces the previous value.
        /// </summary>
        private static FeedbackService _instance; //Lets me shutdown elegantly, may become redundant depending on testing

        public FeedbackService(IUserSettings userSettings, ApplicationInfo applicationInfo, FeedbackClient feedbackClient)
        {
            _userSettings = userSettings;
            _applicationInfo = applicationInfo;
            _feedbackClient = feedbackClient;

            _instance = this;
            //In the case of a WPF window being closed, this is called just after the WPF render thread is dead - exactly what I want
            AppDomain.CurrentDomain.DomainUnload += CurrentDomain_DomainUnload;
        }

        /// <summary>
        /// An ObjectDisposedException raised during disposal is ignored; any other exception leaves
        /// the handler.
        /// </summary>
        private void CurrentDomain_DomainUnload(object sender, EventArgs e)
        {
            try
            {
                DisposeClient();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void SendFeedback(Feedback feedback)
        {
            _feedbackClient.PostFeedback(feedback);
        }

        public void SendHandledExceptionFeedback(Exception exception, Feedback feedback = null)
        {
            _feedbackClient.PostExceptionFeedback(exception, feedback);
        }

        public void SendHandledExceptionFeedback(Exception exception, string feedbackMessage)
        {
            _feedbackClient.PostExceptionFeedback(exception, feedbackMessage);
        }

        /// <summary>
        /// Same call as SendHandledExceptionFeedback, so handled and unhandled exceptions both
        /// produce Exception-type requests.
        /// </summary>
        public void SendExceptionFeedback(Exception exception, Feedback feedback = null)
        {
            _feedbackClient.PostExceptionFeedback(exception, feedback);
        }

        /// <summary>
        /// Crash requests carry the same data as exception requests, because both are built by
        /// GetExceptionData.
        /// </summary>
        public void SendCrashFeedback(Exception exception, Feedback feedback = null)
        {
            _feedbackClient.PostCrashFeedback(exception, feedback);
        }

        public void Wait(int timeoutMs)
        {
            _feedbackClient?.Wait(timeoutMs);
        }

        public void DisposeClient()
        {
            _feedbackClient?.Dispose();
        }
    }
}
