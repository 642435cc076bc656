/*
 * Tests licensing, crash feedback, usage metrics and the carry-over of settings from a previous
 * release against OnlineServicesServer, an HTTP server on a free loopback port. Each test builds
 * the program's container over a fresh temporary data folder, with the program's settings pointed
 * at that server. Services are created directly or resolved with typed parameters, and the
 * server's Received collection lets tests wait for each request that arrives. Dispose reloads the
 * settings and restores XDG_DATA_HOME, so values changed here and not saved do not outlive the
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using IxleLia.Analysis5.Contracts;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Infrastructure;
using IxleLia.Messages;
using IxleLia.Online;
using IxleLia.Properties;
using IxleLia.Services;
using LANRAVAN.Infrastructure.Settings;
using LANRAVAN.Logging.Feedback;
using OnlineServices;
using LicenseCheckResult = IxleLia.Analysis5.Contracts.LicenseCheckResult;
using Xunit;

namespace IxleLia.Tests.Online
{
    /// <summary>
    /// The online jobs against the stand-in of the vendor's services on 127.0.0.1, with the
    /// program's settings pointed at it. The product name comes from the branding of the running
    /// WPF application, which Mono cannot load, so these tests give their own ApplicationInfo.
    /// </summary>
    [Collection("Startup")]
    public class OnlineTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ixlelia-online-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// Chosen while the fields are initialized, before the constructor body runs, so BaseUrl is
        /// already complete when the settings are written.
        /// </summary>
        private readonly int _port = FreeLoopbackPort();
        private readonly IContainer _container;
        private readonly ApplicationInfo _info = new TestApplicationInfo();

        public OnlineTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);
            Settings.Default["OnlineServicesBaseUrl"] = BaseUrl;
            Settings.Default["FeedbackServiceUrl"] = BaseUrl + "/api/feedback";
            Settings.Default["UpdateCheckUrl"] = BaseUrl + "/api/update";
            // Starts every test with no stored code.
            Settings.Default.VIPCode = "";
            // IgnoreStartableComponents keeps Autofac from starting startable components at build
            // time, so each test starts only what it uses, as the analytics test does.
            _container = new LanraVanContainerBuilder().BuildContainer(ContainerBuildOptions.IgnoreStartableComponents);
        }

        private string BaseUrl => "http://127.0.0.1:" + _port;

        public void Dispose()
        {
            _container.Dispose();
            // Reload discards the unsaved changes to the URLs and the code, returning to the last
            // saved values.
            Settings.Default.Reload();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            // An IOException while deleting only leaves the temporary folder behind; it does not
            // fail the test.
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        [Fact]
        public void A_VIP_code_refused_by_the_licence_server_leaves_analysis_disabled()
        {
            using (var server = new OnlineServicesServer(BaseUrl, Path.Combine(_root, "received")))
            {
                // The network reports up, and HttpLicenseServiceClient replaces the default
                // client, so the check actually reaches the local server.
                var licensing = CreateLicensingService(new NetworkStatus(true), address => new HttpLicenseServiceClient(address.Uri));

                var status = licensing.CheckAndSetLicense(" VIP-123 ".Trim()).Result;

                // The returned status is Invalid, while the service's own state stays
                // NoVipCodeProvided because the refused code is not adopted.
                Assert.Equal(ActivationStatus.States.Invalid, status.State);
                Assert.Equal(ActivationStatus.States.NoVipCodeProvided, licensing.ActivationStatus.State);
                Assert.False(licensing.IsAnalysisEnabled);
                // A refused code is not kept.
                Assert.Equal("", Settings.Default.VIPCode);
                // First throws if no request to the licence path arrived; the body must carry the
                // trimmed code.
                var check = server.Received.First(r => r.Path == "Services/License/CheckLicense");
                Assert.Contains("VIP-123", check.Body);
            }
        }

        [Fact]
        public void Without_a_network_or_a_server_the_code_cannot_be_checked()
        {
            // Stored before the service is created, so the service starts with this code.
            Settings.Default.VIPCode = "VIP-STORED";

            var network = new NetworkStatus(false);
            var licensing = CreateLicensingService(network);
            // Offline, the stored code is not confirmed: NotValidated.
            Assert.Equal(ActivationStatus.States.NotValidated, licensing.RecheckLicense().Result.State);
            // A new code cannot be checked offline, so it is not taken up; the final check shows
            // the stored code unchanged.
            Assert.Equal(ActivationStatus.States.NoVipCodeProvided, licensing.CheckAndSetLicense("VIP-NEW").Result.State);
            Assert.False(licensing.IsAnalysisEnabled);

            // Network up, nothing listening: the stored code stays usable but unconfirmed.
            network.IsInternetConnectionUp = true;
            // No server is created in this test, so nothing answers on the port.
            var status = licensing.RecheckLicense().Result;
            Assert.Equal(ActivationStatus.States.NotValidated, status.State);
            // Use is allowed on the unconfirmed stored code, yet analysis stays disabled.
            Assert.True(status.IsUsageAllowed);
            Assert.False(licensing.IsAnalysisEnabled);
            Assert.Equal("VIP-STORED", Settings.Default.VIPCode);
        }

        [Fact]
        public void A_crash_report_made_offline_is_kept_and_sent_at_the_next_start()
        {
            var firstRun = CreateFeedbackService();
            // No server runs at this point, so the report cannot be sent and goes to the offline
            // cache.
            firstRun.SendCrashFeedback(new InvalidOperationException("Deck stalled"), new Feedback("Crash", "dj@example.com", "It closed"));
            firstRun.Wait(2000);
            firstRun.DisposeClient();

            // Exactly one cached request file must exist after the failed send.
            Assert.Single(Directory.GetFiles(new AppSettings().OfflineRequestCachePath, "*.ofl1"));

            using (var server = new OnlineServicesServer(BaseUrl, Path.Combine(_root, "received")))
            {
                var nextRun = CreateFeedbackService();
                // Creating the service alone must send the cached report; TryTake waits up to 20
                // seconds for it to arrive.
                Assert.True(server.Received.TryTake(out var report, TimeSpan.FromSeconds(20)));
                Assert.Equal("api/feedback", report.Path);
                Assert.Contains("Deck stalled", report.Body);
                Assert.Contains("It closed", report.Body);
                nextRun.DisposeClient();
            }
        }

        [Fact]
        public void Usage_metrics_are_posted_once_their_interval_has_passed()
        {
            using (var server = new OnlineServicesServer(BaseUrl, Path.Combine(_root, "received")))
            {
                var messenger = _container.Resolve<Messenger>();
                // Built directly from the container's messenger and settings provider, and started
                // by hand because startable components are not started.
                var analytics = new AnalyticsService(messenger, _container.Resolve<ISettingsProvider>(), _info);
                analytics.Start();

                // No report has been made in this session yet, so the first count goes at once.
                messenger.Publish(new AnFilesAddedCommand { Count = 3 });
                Assert.True(server.Received.TryTake(out var report, TimeSpan.FromSeconds(20)));
                Assert.Equal("api/v1/appusage", report.Path);
                // The JSON body must carry the metric name and the count of 3 together.
                Assert.Contains("\"Metric\":\"Tracks Added\",\"Value\":3", report.Body);

                // The next count waits for the interval.
                messenger.Publish(new AnFilesAddedCommand { Count = 2 });
                // Only checks that nothing arrives within 2 seconds; the interval itself is longer
                // than this wait can show.
                Assert.False(server.Received.TryTake(out _, TimeSpan.FromSeconds(2)));
            }
        }

        [Fact]
        public void The_VIP_code_of_the_previous_release_is_carried_over()
        {
            // An IxleLia 8 install: its program (any file with a version), its IxleLia.exe.config
            // and the user.config in the folder named after the program's file version.
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Directory.CreateDirectory(Path.GetDirectoryName(ApplicationPaths.PreviousVersionExePath));
            // The test assembly is copied only so the file carries a file version.
            File.Copy(typeof(LicensingService).Assembly.Location, ApplicationPaths.PreviousVersionExePath);
            // This version names the user.config folder built below.
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(ApplicationPaths.PreviousVersionExePath).FileVersion;
            // The config declares the settings section group so the values in user.config can be
            // read as the program's Settings.
            File.WriteAllText(ApplicationPaths.PreviousVersionAppConfigPath,
                "<configuration><configSections><sectionGroup name=\"userSettings\" type=\"System.Configuration.UserSettingsGroup, System\">" +
                "<section name=\"IxleLia.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System\" allowExeDefinition=\"MachineToLocalUser\" />" +
                "</sectionGroup></configSections></configuration>");
            // Without the company folder there is nothing to carry over, and the start goes on.
            _container.Resolve<IStartupMigrationService>().TryMigrateSettingsFromPreviousMajorRelease();
            // The first migration runs before the user.config folder exists, and the code stays
            // empty.
            Assert.Equal("", Settings.Default.VIPCode);
            // The folder sits under local application data: the company folder, then an exe-named
            // folder, then the file version read above.
            var userConfigFolder = Path.Combine(local, "IxleLia_LLC", "IxleLia.exe_Url_x", version);
            Directory.CreateDirectory(userConfigFolder);
            File.WriteAllText(Path.Combine(userConfigFolder, "user.config"),
                "<configuration><userSettings><IxleLia.Properties.Settings>" +
                "<setting name=\"VIPCode\" serializeAs=\"String\"><value>VIP-8</value></setting>" +
                "<setting name=\"EliteMode\" serializeAs=\"String\"><value>True</value></setting>" +
                "</IxleLia.Properties.Settings></userSettings></configuration>");

            try
            {
                _container.Resolve<IStartupMigrationService>().TryMigrateSettingsFromPreviousMajorRelease();

                // Both VIPCode and EliteMode are carried over from the previous release's
                // user.config.
                Assert.Equal("VIP-8", Settings.Default.VIPCode);
                Assert.True(Settings.Default.EliteMode);
            }
            finally
            {
                // Resetting and saving in finally leaves empty saved values even if an assertion
                // fails, since Dispose's Reload returns to saved values, not to those before the
                // test.
                Settings.Default.VIPCode = "";
                Settings.Default.EliteMode = false;
                Settings.Default.Save();
            }
        }

        private LicensingService CreateLicensingService(INetworkStatusService network, Func<EndpointAddress, ILicenseServiceClient> clientFactory = null)
        {
            // Autofac uses a TypedParameter in place of any registration of the same type, so
            // these values override what the container would give.
            var parameters = new List<Parameter>
            {
                new TypedParameter(typeof(INetworkStatusService), network),
                new TypedParameter(typeof(ApplicationInfo), _info)
            };
            // Without a factory, LicensingService gets the container's own client factory.
            if (clientFactory != null)
            {
                parameters.Add(new TypedParameter(typeof(Func<EndpointAddress, ILicenseServiceClient>), clientFactory));
            }

            return _container.Resolve<LicensingService>(parameters);
        }

        /// <summary>
        /// The feedback chain as the logging module wires it from the program's settings.
        /// </summary>
        private FeedbackService CreateFeedbackService()
        {
            // User settings read through the container's settings provider; AppSettings supplies
            // the service URL and the offline cache path.
            var user = new UserSettings(_container.Resolve<ISettingsProvider>());
            var app = new AppSettings();
            return new FeedbackService(user, _info, new FeedbackClient(new LANRAVAN.Logging.Feedback.FeedbackServiceClient(app, _info, user), app));
        }

        private static int FreeLoopbackPort()
        {
            // Port 0 lets the system pick a free port, which is read back and released so the
            // server can bind to it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private class TestApplicationInfo : ApplicationInfo
        {
            /// <summary>
            /// Fixed values stand in for the running application's branding.
            /// </summary>
            public override string ApplicationVersion => "10.0.0.0";

            public override string ProductName => "IxleLia";
        }

        /// <summary>
        /// LicenseServiceClient's REST/JSON call made with HttpClient: Mono's WCF cannot write the
        /// contract's namespaced types as JSON, so under Mono it never reaches the server.
        /// </summary>
        private class HttpLicenseServiceClient : ILicenseServiceClient
        {
            private readonly Uri _address;

            public HttpLicenseServiceClient(Uri address)
            {
                _address = address;
            }

            /// <summary>
            /// There is no channel to open; every call makes its own HttpClient.
            /// </summary>
            public void Open()
            {
            }

            public LicenseCheckResult CheckLicense(LicenseCheckRequest request)
            {
                // The request is written as JSON into memory so it can be posted as a byte body.
                var body = new MemoryStream();
                new DataContractJsonSerializer(typeof(LicenseCheckRequest)).WriteObject(body, request);
                using (var client = new HttpClient())
                {
                    var content = new ByteArrayContent(body.ToArray());
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // Posts to the service address plus /CheckLicense and blocks on Result until
                    // the response arrives.
                    var response = client.PostAsync(_address + "/CheckLicense", content).Result;
                    return (LicenseCheckResult)new DataContractJsonSerializer(typeof(LicenseCheckResult)).ReadObject(response.Content.ReadAsStreamAsync().Result);
                }
            }

            /// <summary>
            /// A caller using the Begin/End pair gets NotSupportedException; only the blocking
            /// CheckLicense works here.
            /// </summary>
            public IAsyncResult BeginCheckLicense(LicenseCheckRequest request, AsyncCallback callback, object state) => throw new NotSupportedException();

            public LicenseCheckResult EndCheckLicense(IAsyncResult result) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// A network status the test controls: the flag can be set directly, and Recheck raises
        /// StatusChanged without changing the flag.
        /// </summary>
        private class NetworkStatus : INetworkStatusService
        {
            public NetworkStatus(bool isUp)
            {
                IsInternetConnectionUp = isUp;
            }

            public event EventHandler<EventArgs> StatusChanged;

            /// <summary>
            /// The public setter lets a test bring the network up midway, as the offline licence
            /// test does.
            /// </summary>
            public bool IsInternetConnectionUp { get; set; }

            public void Recheck()
            {
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
