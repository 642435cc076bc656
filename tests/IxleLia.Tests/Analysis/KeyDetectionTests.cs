/*
 * Tests KeyDetectionService's request and error handling. It runs against a local
 * OnlineServicesServer on a free loopback port, through a client that posts plain JSON. Each test
 * writes a 4 s click track and passes it to DetectKey with an AudioAnalysisResult. The VIP code
 * read from settings when the test began is written back in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Autofac.Features.OwnedInstances;
using IxleLia.Analysis5.Contracts;
using IxleLia.Audio;
using IxleLia.Online;
using IxleLia.Services;
using OnlineServices;
using Xunit;

namespace IxleLia.Tests.Analysis
{
    public class KeyDetectionTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ixlelia-keys-" + Guid.NewGuid().ToString("N"));
        private readonly string _previousVipCode = new SettingsProvider().VIPCode;

        public KeyDetectionTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            new SettingsProvider().VIPCode = _previousVipCode;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task A_request_the_server_refuses_ends_in_the_invalid_licence_error()
        {
            // Binding port 0 lets the OS pick a free port; it is released at once so the server
            // can take it.
            var port = FreePort();
            using (var server = new OnlineServicesServer($"http://127.0.0.1:{port}/", null))
            {
                var client = new JsonAnalysisServiceClient($"http://127.0.0.1:{port}/Services/Analysis");
                var settings = new SettingsProvider { VIPCode = "TEST-0000", EliteMode = false, LogOutgoingAnalysisRequests = false };
                // The Owned wrapper disposes the client itself, whose Dispose does nothing, so the
                // same client and its LastRequest stay usable after the call.
                var service = new KeyDetectionService(() => new Owned<IAnalysisServiceClient>(client, client), settings);
                // 4 s at 120 BPM gives 8 beats 0.5 s apart. The single segment carries 352
                // features, 4 runs of the values 0 to 87.
                var analysis = new AudioAnalysisResult
                {
                    Duration = TimeSpan.FromSeconds(4),
                    Tempo = 120,
                    Beats = Enumerable.Range(0, 8).Select(i => i * 0.5).ToList(),
                    Segments = { new SegmentAnalysis { StartTime = 0, EndTime = 4, Features = Enumerable.Range(0, 352).Select(i => (double)(i % 88)).ToList() } }
                };

                var error = await Assert.ThrowsAsync<InvalidLicenseException>(() => service.DetectKey(new DetectKeyParams(WriteClickTrack(), analysis, null)));

                Assert.Equal("The VIP code you entered is no longer valid.", error.Message);
                // A refusal is an answer, not a failure: it is not retried.
                Assert.Equal(1, server.AnalysisRequestCount);
                // Checks the request carried the settings' VIP code, all 352 features and some cue
                // point data.
                Assert.Equal("TEST-0000", client.LastRequest.VIPCode);
                Assert.Equal(352, client.LastRequest.Segments.Single().Features.Count);
                Assert.False(string.IsNullOrEmpty(client.LastRequest.CuePointData));
            }
        }

        [Fact]
        public void An_analysis_without_segments_is_a_damaged_file_and_sends_nothing()
        {
            // Port 9 is never contacted: LastRequest stays null only if AnalyzeSong is never
            // called.
            var client = new JsonAnalysisServiceClient("http://127.0.0.1:9/none");
            var service = new KeyDetectionService(() => new Owned<IAnalysisServiceClient>(client, client), new SettingsProvider());

            DamagedFileException thrown = null;
            // There is no await, so the catch sees the exception only if DetectKey throws it
            // before returning; a faulted task would leave thrown null.
            try { service.DetectKey(new DetectKeyParams(WriteClickTrack(), new AudioAnalysisResult(), null)); }
            catch (DamagedFileException e) { thrown = e; }
            Assert.NotNull(thrown);
            Assert.Null(client.LastRequest);
        }

        private string WriteClickTrack()
        {
            const int rate = 11025;
            // 4 s of mono 16-bit audio at 11025 Hz is 44100 samples and 88200 data bytes, so the
            // RIFF size is 88236.
            var samples = rate * 4;
            var path = Path.Combine(_folder, "clicks.wav");
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + samples * 2);
                // Writes the WAVE tag and the fmt chunk id in one call.
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                {
                    // rate / 2 truncates to 5512 samples, about 0.5 s per beat. The first 200
                    // samples of each beat carry a sine burst of amplitude 20000, and the rest are
                    // silent.
                    var sinceBeat = i % (rate / 2);
                    writer.Write((short)(sinceBeat < 200 ? 20000 * Math.Sin(i * 0.7) : 0));
                }
            }
            return path;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Sends the request as the program's WCF client does (a bare JSON body, POST to
        /// AnalyzeSong10); Mono's WCF web client cannot serialise the contract's namespaced types.
        /// </summary>
        private class JsonAnalysisServiceClient : IAnalysisServiceClient
        {
            private readonly string _address;

            public JsonAnalysisServiceClient(string address)
            {
                _address = address;
            }

            public SongAnalysisRequest LastRequest { get; private set; }

            public SongAnalysisResult AnalyzeSong(SongAnalysisRequest request)
            {
                // Set before sending, so the request can be inspected even when the call then
                // throws.
                LastRequest = request;
                var web = (HttpWebRequest)WebRequest.Create(_address + "/AnalyzeSong10");
                web.Method = "POST";
                web.ContentType = "application/json";
                using (var body = web.GetRequestStream())
                    new DataContractJsonSerializer(typeof(SongAnalysisRequest)).WriteObject(body, request);
                // HttpWebRequest throws WebException for an error status, so only a successful
                // reply is deserialised.
                using (var response = web.GetResponse())
                using (var stream = response.GetResponseStream())
                    return (SongAnalysisResult)new DataContractJsonSerializer(typeof(SongAnalysisResult)).ReadObject(stream);
            }

            public IAsyncResult BeginAnalyzeSong(SongAnalysisRequest request, AsyncCallback callback, object state)
            {
                // A Task is also an IAsyncResult, so the task itself is returned and passed to the
                // callback, and EndAnalyzeSong casts it back.
                var task = Task.Run(() => AnalyzeSong(request));
                task.ContinueWith(t => callback?.Invoke(t));
                return task;
            }

            /// <summary>
            /// GetAwaiter().GetResult() rethrows the original exception rather than an
            /// AggregateException.
            /// </summary>
            public SongAnalysisResult EndAnalyzeSong(IAsyncResult result) => ((Task<SongAnalysisResult>)result).GetAwaiter().GetResult();

            public AlgorithmVersionsResult GetLatestAlgorithmVersions() => throw new NotSupportedException();

            public IAsyncResult BeginGetLatestAlgorithmVersions(AsyncCallback callback, object state) => throw new NotSupportedException();

            public AlgorithmVersionsResult EndGetLatestAlgorithmVersions(IAsyncResult result) => throw new NotSupportedException();

            public void Dispose()
            {
            }
        }
    }
}
