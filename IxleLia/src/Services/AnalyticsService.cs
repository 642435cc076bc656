using IxleLia.AppAnalytics;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Messages;
using IxleLia.UI.GlobalMessageHandlers;
using LANRAVAN.Infrastructure.Settings;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Globalization;
using System.Threading;

namespace IxleLia.Services
{
    class AnalyticsService : GlobalMessageHandler
    {
        public AnalyticsService(Messenger messenger, ISettingsProvider settingsProvider, ApplicationInfo applicationInfo)
            : base(messenger)
        {
            _messenger = messenger;
            _settingsProvider = settingsProvider;
            _applicationInfo = applicationInfo;

            // The id is created once and written back to settings, so later sessions report under
            // the same id.
            if (string.IsNullOrEmpty(_settingsProvider.AnalyticsId))
            {
                _settingsProvider.AnalyticsId = Guid.NewGuid().ToString();
            }

            _analyticsClient = CreateClient(_settingsProvider.AnalyticsId, _applicationInfo.ProductName, _applicationInfo.ApplicationVersion);

            // Reporting must be configured before the session start is logged so that the start
            // event follows the EliteMode setting.
            ConfigureReporting();

            _settingsProvider.PropertyChanged += HandleSettingChanged;
            _analyticsClient.LogSessionStart();

            _lanravanMetricsClient = CreateMetricsClient();
        }

        private LanravanMetricsClient CreateMetricsClient()
        {
            var metricsClient = new LanravanMetricsClient(_settingsProvider.OnlineServicesBaseUrl,
                _applicationInfo.ProductName,
                _applicationInfo.Platform,
                _applicationInfo.ApplicationVersion,
                _settingsProvider.VIPCode,
                ApplicationPaths.GetDataDirectoryPath("OfflineEvents/Metrics"));
            return metricsClient;
        }

        private void ConfigureReporting()
        {
            // Events are sent only while EliteMode is on; when it is turned off the client stops
            // reporting until it is turned back on.
            _analyticsClient.IsReportingEnabled = _settingsProvider.EliteMode;
        }

        private void HandleSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SettingsProvider.EliteModePropertyName)
            {
                ConfigureReporting();
            }

            if (e.PropertyName == SettingsProvider.VIPCodePropertyName)
            {
                // The metrics client takes the VIP code in its constructor, so a new client is
                // built whenever the code changes.
                var previousMetricsClient = _lanravanMetricsClient;
                _lanravanMetricsClient = CreateMetricsClient();
                previousMetricsClient.Dispose();
            }
        }

        private static AnalyticsReportingClient CreateClient(string analyticsId, string productName, string applicationVersion)
        {
            var analyticsClient = new AnalyticsReportingClient(TrackingId, analyticsId, productName, applicationVersion, ApplicationPaths.GetDataDirectoryPath("OfflineEvents/Analytics"))
            {
                Language = CultureInfo.CurrentUICulture.Name
            };

            return analyticsClient;
        }

        private string LastPage
        {
            get { return _lastPage; }
            // Interlocked.Exchange makes the write atomic because page views and exceptions can
            // arrive on different threads.
            set { Interlocked.Exchange(ref _lastPage, value); }
        }

        protected override void SubscribeToMessages()
        {
            Messenger.Messages<ApplicationShuttingDownMessage>().Subscribe(m =>
            {
                // The session end event is logged and the clients are disposed in this handler, so
                // nothing should be logged to them after shutdown. Usage counted since the last
                // metrics report goes with it (kept offline if it cannot be sent now).
                ReportMetrics();
                _analyticsClient.LogEvent("Session", "Ended", null, null, null, null, null, true);
                _analyticsClient.LogSessionEnd();
                _analyticsClient.Dispose();

                _lanravanMetricsClient.Dispose();
            });

            Messenger.Messages<AnPageViewed>().Subscribe(m =>
            {
                _analyticsClient.LogPageView(m.PageName);
                LastPage = m.PageName;
            });

            Messenger.Messages<AnExceptionOccured>().Subscribe(m =>
            {
                _analyticsClient.LogException(m.Exception, true, LastPage);
            });

            Messenger.Messages<AnWindowSizeChanged>().Subscribe(m =>
            {
                // Fractional sizes are truncated, e.g. 1280.6 by 720.4 is reported as "1280x720".
                _analyticsClient.ViewportSize = ((int)m.NewSize.Width) + "x" + ((int)m.NewSize.Height);
            });

            Messenger.Messages<AnFilesAddedCommand>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Tracks Added", null, m.Count);
                CountMetric("Tracks Added", m.Count);
            });
            Messenger.Messages<AnFilesReanlysisCommand>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Tracks Re-analyzed", null, m.Count);
                CountMetric("Tracks Re-analyzed", m.Count);
            });
            Messenger.Messages<AnTagsUpdated>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Update Tags", null, m.Count);
                CountMetric("Update Tags", m.Count);
            });
            Messenger.Messages<AnSeratoCuePointExported>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Export Cue Points to Serato", null, m.Count);
                CountMetric("Export Cue Points to Serato", m.Count);
            });
            Messenger.Messages<AnTraktorCuePointExported>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Export Cue Points to Traktor", null, m.Count);
                CountMetric("Export Cue Points to Traktor", m.Count);
            });
            Messenger.Messages<AnPioneerCuePointExported>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Export Cue Points to Pioneer", null, m.Count);
                CountMetric("Export Cue Points to Pioneer", m.Count);
            });
            Messenger.Messages<AnFileRenamed>().Subscribe(m =>
            {
                // The naming convention is part of the action text, so each convention is counted
                // as a separate action.
                _analyticsClient.LogEvent("Files", string.Format("Rename Files ({0})", m.FormatConventionString), null, m.Count);
                CountMetric("Rename Files", m.Count);
            });

            Messenger.Messages<TrackOpenedInAudioPlayerMessage>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Editor", "Load Song In Audio Player");
            });

            Messenger.Messages<CamelotSelectionChangedMessage>().Subscribe(m =>
            {
                _analyticsClient.LogEventStringValue("Command", "Select Camelot Filter", null, m.Key.ToString());
            });

            Messenger.Messages<CuePointEditedMessage>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Editor", "Edit Cue Point");
            });
            Messenger.Messages<CuePointAddedMessage>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Editor", "Add Cue Point");
            });
            Messenger.Messages<CuePointRemovedMessage>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Editor", "Remove Cue Point");
            });

            Messenger.Messages<AnCommandInvoked>().Subscribe(m =>
            {
                // LastPage holds the page that was viewed most recently, which may be null if no
                // page view has arrived yet.
                _analyticsClient.LogEvent("Command", m.CommandName, m.FurtherInfo, pageName: LastPage);
            });

            Messenger.Messages<AnSegmentEnergyLevelChanged>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Editor", "Energy Level Changed", string.Format("{0}->{1}", m.From, m.To), pageName: LastPage);
            });

            Messenger.Messages<AnSegmentKeyChanged>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Editor", "Key Changed", string.Format("{0}->{1}", m.From, m.To), pageName: LastPage);
            });

        }

        /// <summary>
        /// Adds to a usage count, and sends the counts when MetricsReportingInterval has passed
        /// since the last report (so the first count of a session is sent at once).
        /// </summary>
        private void CountMetric(string metric, int count)
        {
            _metrics.AddOrUpdate(metric, count, (name, total) => total + count);

            lock (_metricsGate)
            {
                if (DateTime.Now - _lastMetricsReport < MetricsReportingInterval)
                {
                    return;
                }
            }

            ReportMetrics();
        }

        private void ReportMetrics()
        {
            lock (_metricsGate)
            {
                _lastMetricsReport = DateTime.Now;
                var metrics = _metrics.Keys
                    .Select(name => new MetricValue { Metric = name, Value = _metrics.TryRemove(name, out var total) ? total : 0 })
                    .Where(m => m.Value != 0)
                    .ToList();
                if (metrics.Count > 0)
                {
                    _lanravanMetricsClient.LogMetrics(metrics);
                }
            }
        }

        internal static void EmergencyExceptionLog(Exception ex)
        {
            //Emergency exception handling, we use this when all hope is lost (e.g., lack of environment files, crappy machine, etc.)
            //so that we can approximate how many people experience fatal errors (don't have an analytics ID associated yet) and what they are.
            string analyticsId = null;
            try
            {
                // The settings store itself may fail to load here, so any exception is swallowed
                // and a fresh id is used in its place.
                analyticsId = IxleLia.Properties.Settings.Default.AnalyticsId;
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(analyticsId))
            {
                analyticsId = Guid.NewGuid().ToString();
            }

            // A separate short-lived client is used because the service instance may not exist
            // when this runs.
            var analyticsClient = CreateClient(analyticsId, ApplicationHelpers.GetProductName(), ApplicationHelpers.GetApplicationVersion().ToString());
            analyticsClient.LogException(ex, true);
        }

        private const string TrackingId = "YOUR_TRACKING_ID";

        private readonly Messenger _messenger;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ApplicationInfo _applicationInfo;
        private readonly ConcurrentDictionary<string, int> _metrics = new ConcurrentDictionary<string, int>();
        private readonly object _metricsGate = new object();
        private AnalyticsReportingClient _analyticsClient;
        private string _lastPage;
        private LanravanMetricsClient _lanravanMetricsClient;
        private DateTime _lastMetricsReport;

        private static readonly TimeSpan MetricsReportingInterval = TimeSpan.FromMinutes(10);
    }
}
