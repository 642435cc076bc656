/*
 * Turns Feedback objects and exceptions into flat string-keyed dictionaries and POSTs them as JSON
 * to the configured feedback URL. Plain feedback is labelled "Feedback", with any Data entries
 * added to the text. Exceptions, for both crash and handled cases, are labelled "Bug", with the
 * host process name and the exception's ToString added. Both kinds get the same user, OS, product
 * and machine fields from SetBasicData. A crash or exception report that cannot be delivered
 * (network error) fails its task, so the queue keeps it; plain feedback swallows every error. The
 * response status is not acted on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using LANRAVAN.Infrastructure.Extensions;
using LANRAVAN.Infrastructure.Settings;

namespace LANRAVAN.Logging.Feedback
{
    /// <summary>
    /// The class responsible for interacting with the Feedback service
    /// </summary>
    public class FeedbackServiceClient
    {
        private readonly IUserSettings _userSettings;
        private readonly ApplicationInfo _applicationInfo;
        private readonly string _feedbackUrl;

        public FeedbackServiceClient(IAppSettings appSettings, ApplicationInfo applicationInfo, IUserSettings userSettings)
        {
            _feedbackUrl = appSettings.PostFeedbackUrl;
            _userSettings = userSettings;
            _applicationInfo = applicationInfo;
        }

        public async Task SendFeedback(Feedback feedback)
        {
            try
            {
                // The payload is built inside the try here, so an error in GetFeedbackData, such
                // as a null Data value, is swallowed too.
                await SendData(GetFeedbackData(feedback));
            }
            catch (Exception )
            {
                //Don't use logger, will cause infinite loop
            }
        }

        public async Task SendCrashFeedback(Exception exception, Feedback feedback = null)
        {
             // GetExceptionData runs outside any try. An error while building the payload, for
             // example a null exception, faults the returned task instead of being swallowed.
             await SendData(GetExceptionData(exception, feedback));
        }

        public async Task SendExceptionData(Exception exception, Feedback feedback = null)
        {
             await SendData(GetExceptionData(exception, feedback));
        }

        private async Task SendData(Dictionary<string, object> data)
        {
            try
            {
                // A new HttpClient for each request, disposed right after the response.
                using (var client = new HttpClient())
                {
                    // A non-success status does not throw here, so only transport or serialization
                    // errors reach the catch.
                    var response = await client.PostAsJsonAsync(_feedbackUrl, data);
                    HttpStatusCode statusCode = response.StatusCode;
                }
            }
            catch (Exception )
            {
                //Don't use logger, will cause infinite loop. The caller's queue retries the report
                //and keeps it on disk at shutdown.
                throw;
            }
        }

        private Dictionary<string, object> GetFeedbackData(Feedback feedback)
        {
            var data = new Dictionary<string, object>
            {
                { "Subject", feedback.Subject },
                {"CustomerEmailAddress", feedback.EmailAddress},
                {"FeedbackType", "Feedback"}
            };

            string feedbackText = feedback.FeedbackMessage;
            // The separator is added only when Data has entries. For example, message "Hi" with
            // Data {A: 1} gives "Hi", a newline, "================== ", a newline, then a blank
            // line and "A: 1 " with a newline.
            if (feedback.Data.Count > 0)
            {
                feedbackText = feedbackText + Environment.NewLine + "================== " + Environment.NewLine;
            }
            foreach (var pair in feedback.Data)
            {
                feedbackText = feedbackText + Environment.NewLine + pair.Key + ": " + pair.Value.ToString() + " " + Environment.NewLine;
            }

            data.Add("Feedback", feedbackText);

            SetBasicData(data);
            return data;
        }

        private Dictionary<string, object> GetExceptionData(Exception exception, Feedback feedback = null)
        {
            var data = new Dictionary<string, object>
            {
                { "Feedback", feedback == null ? " " : feedback.FeedbackMessage }, 
                { "Subject", feedback == null ? " " : feedback.Subject.IsNullOrEmpty() ? " " : feedback.Subject},
                {"CustomerEmailAddress", feedback == null ? " " : feedback.EmailAddress},
                {"FeedbackType", "Bug"}
            };

            var processName = Process.GetCurrentProcess().ProcessName;
            // The dictionary value is typed object, so += concatenates its string form. A null
            // FeedbackMessage just gives text that starts with the newline.
            data["Feedback"] += Environment.NewLine + "Host: " + processName;

            var exceptionText = exception.ToString();
            if (!string.IsNullOrEmpty(exceptionText))
            {
                data["Feedback"] += Environment.NewLine + exceptionText;
            }

            SetBasicData(data);
            return data;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key. These keys do not overlap the ones the two
        /// builders set, so call this once per dictionary, after those entries.
        /// </summary>
        private void SetBasicData(Dictionary<string, object> data)
        {
            data.Add("VIPCode", _userSettings.VIPCode);
            data.Add("OSVersion", Environment.OSVersion.ToString());
            data.Add("Platform", _applicationInfo.Platform);
            data.Add("Product", _applicationInfo.ProductName);
            data.Add("ProductVersion", _applicationInfo.ApplicationVersion);
            data.Add("SystemInformation", $"is 64 bit: {Environment.Is64BitOperatingSystem}, processors count: {Environment.ProcessorCount}");
        }
    }
}
