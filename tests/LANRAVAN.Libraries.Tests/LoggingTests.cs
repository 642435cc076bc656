/*
 * Tests that feedback and bug reports which cannot be sent are saved to a cache file and posted by
 * the next service that has a working client. It also tests that a logged exception keeps the
 * level the caller chose. The feedback test starts an HttpListener on a free loopback port and
 * turns each JSON body it receives into a dictionary. A service whose client has no service client
 * then stores the reports, and a second service built over the same cache folder posts them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LANRAVAN.Infrastructure.Settings;
using LANRAVAN.Logging;
using LANRAVAN.Logging.Feedback;
using Newtonsoft.Json;
using Xunit;

namespace LANRAVAN.Libraries.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// The settings, user and application-info classes supply fixed values, so the posted
        /// fields can be compared exactly.
        /// </summary>
        private class TestUserSettings : IUserSettings
        {
            public string VIPCode => "VIP-1";
        }

        private class TestAppSettings : IAppSettings
        {
            public string PostFeedbackUrl { get; set; }
            public string OfflineRequestCachePath { get; set; }
        }

        private class TestApplicationInfo : ApplicationInfo
        {
            public override string ApplicationVersion => "10.0.1";
            public override string ProductName => "IxleLia";
        }

        [Fact]
        public void UnsentFeedbackIsKeptOfflineAndSentByTheNextRun()
        {
            var folder = Path.Combine(Path.GetTempPath(), "feedback-" + Guid.NewGuid().ToString("N"));
            // The probed port goes into both the listener prefix and the URL the service client
            // posts to, so the two always match.
            var port = FreeLoopbackPort();
            var settings = new TestAppSettings
            {
                PostFeedbackUrl = $"http://127.0.0.1:{port}/feedback/",
                OfflineRequestCachePath = folder
            };
            var user = new TestUserSettings();
            var info = new TestApplicationInfo();
            var received = new BlockingCollection<Dictionary<string, string>>();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(settings.PostFeedbackUrl);
                listener.Start();
                // Each request is parsed and queued before the 200 reply is sent, so a post that
                // succeeded can always be found in received. Stopping the listener in finally ends
                // this loop.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        var context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            received.Add(JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd()));
                        context.Response.StatusCode = 200;
                        context.Response.Close();
                    }
                });

                try
                {
                    // First run: no service client, so every send fails and the queue holds on
                    // to the reports until the program shuts down.
                    var offline = new FeedbackService(user, info, new FeedbackClient(null, settings));
                    offline.SendFeedback(new Feedback("Key looks wrong", "dj@example.com", "Track 3 is 8A"));
                    offline.SendHandledExceptionFeedback(new InvalidOperationException("Deck stalled"), "while loading");
                    // Disposing the client is what moves the unsent reports to disk: both reports
                    // end up in one .ofl1 file, and the listener has received nothing.
                    offline.DisposeClient();

                    Assert.Single(Directory.GetFiles(folder, "*.ofl1"));
                    Assert.Empty(received);

                    // Next run: the saved reports are read back and posted.
                    var online = new FeedbackService(user, info,
                        new FeedbackClient(new FeedbackServiceClient(settings, info, user), settings));

                    var posts = new List<Dictionary<string, string>>();
                    // Waits up to 20 seconds for each of the two posts and stops at the first
                    // timeout, so a missing post shows up as a wrong count rather than a hang.
                    for (var i = 0; i < 2 && received.TryTake(out var post, TimeSpan.FromSeconds(20)); i++)
                        posts.Add(post);

                    Assert.Equal(2, posts.Count);
                    var feedback = posts.Single(p => p["FeedbackType"] == "Feedback");
                    Assert.Equal("Key looks wrong", feedback["Subject"]);
                    Assert.Equal("dj@example.com", feedback["CustomerEmailAddress"]);
                    Assert.Equal("Track 3 is 8A", feedback["Feedback"]);
                    Assert.Equal("VIP-1", feedback["VIPCode"]);
                    Assert.Equal("IxleLia", feedback["Product"]);
                    Assert.Equal("10.0.1", feedback["ProductVersion"]);
                    Assert.Equal("Windows", feedback["Platform"]);

                    var bug = posts.Single(p => p["FeedbackType"] == "Bug");
                    // The bug report's text starts with the caller's context line, then a line
                    // beginning "Host: ", and the exception message appears somewhere after that.
                    Assert.StartsWith("while loading" + Environment.NewLine + "Host: ", bug["Feedback"]);
                    Assert.Contains("Deck stalled", bug["Feedback"]);

                    // After the posts succeed, the cache file is deleted, so the reports are not
                    // sent a second time.
                    Assert.Empty(Directory.GetFiles(folder, "*.ofl1"));
                    online.DisposeClient();
                }
                finally
                {
                    listener.Stop();
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// Records only the level of each entry, which is all the warning test checks.
        /// </summary>
        private class RecordingLogger : LANRAVAN.Logging.ILogger
        {
            public List<ErrorLevel> Levels { get; } = new List<ErrorLevel>();

            public void Log(string message, ErrorLevel errorLevel, object data = null) => Levels.Add(errorLevel);
        }

        [Fact]
        public void AnExceptionLoggedAsAWarningKeepsTheWarningLevel()
        {
            var sink = new RecordingLogger();

            new Logger("", "10.0.1", sink).LogWarning(new InvalidOperationException("Deck stalled"));

            // Exactly one entry is written, and it has the Warning level, not one taken from the
            // fact that an exception was logged.
            Assert.Equal(ErrorLevel.Warning, Assert.Single(sink.Levels));
        }

        private static int FreeLoopbackPort()
        {
            // Asking for port 0 lets the operating system choose a free port. Stopping the probe
            // releases that port so the HttpListener can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
