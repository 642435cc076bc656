using IxleLia.AppAnalytics;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Messages;
using IxleLia.UI.GlobalMessageHandlers;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;

namespace IxleLia.Services
{
    class AnalyticsService : GlobalMessageHandler
    {
        public AnalyticsService(Messenger messenger, ISettingsProvider settingsProvider)
            : base(messenger)
        {
            _messenger = messenger;
            _settingsProvider = settingsProvider;

            // The id is created once and written back to settings, so later sessions report under
            // the same id.
            if (string.IsNullOrEmpty(_settingsProvider.AnalyticsId))
            {
                _settingsProvider.AnalyticsId = Guid.NewGuid().ToString();
            }

            _analyticsClient = CreateClient(_settingsProvider.AnalyticsId);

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
                ApplicationHelpers.GetProductName(),
                ApplicationHelpers.GetPlatform(),
                ApplicationHelpers.GetApplicationVersion().ToString(),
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
                _lanravanMetricsClient = CreateMetricsClient();
            }
        }

        private static AnalyticsReportingClient CreateClient(string analyticsId)
        {
            var analyticsClient = new AnalyticsReportingClient(TrackingId, analyticsId, ApplicationHelpers.GetProductName(), ApplicationHelpers.GetApplicationVersion().ToString(), ApplicationPaths.GetDataDirectoryPath("OfflineEvents/Analytics"))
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
                // nothing should be logged to them after shutdown.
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
            });
            Messenger.Messages<AnFilesReanlysisCommand>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Tracks Re-analyzed", null, m.Count);
            });
            Messenger.Messages<AnTagsUpdated>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Update Tags", null, m.Count);
            });
            Messenger.Messages<AnSeratoCuePointExported>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Export Cue Points to Serato", null, m.Count);
            });
            Messenger.Messages<AnTraktorCuePointExported>().Subscribe(m =>
            {
                _analyticsClient.LogEvent("Files", "Export Cue Points to Traktor", null, m.Count);
            });
            Messenger.Messages<AnFileRenamed>().Subscribe(m =>
            {
                // The naming convention is part of the action text, so each convention is counted
                // as a separate action.
                _analyticsClient.LogEvent("Files", string.Format("Rename Files ({0})", m.FormatConventionString), null, m.Count);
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

            if (analyticsId == null)
            {
                analyticsId = Guid.NewGuid().ToString();
            }

            // A separate short-lived client is used because the service instance may not exist
            // when this runs.
            var analyticsClient = CreateClient(analyticsId);
            analyticsClient.LogException(ex, true);
        }

        private const string TrackingId = "YOUR_TRACKING_ID";

        private readonly Messenger _messenger;
        private readonly ISettingsProvider _settingsProvider;
        private AnalyticsReportingClient _analyticsClient;
        private string _lastPage;
        private LanravanMetricsClient _lanravanMetricsClient;
        private DateTime _lastMetricsReport;

        private static readonly TimeSpan MetricsReportingInterval = TimeSpan.FromMinutes(10);
    }
}
