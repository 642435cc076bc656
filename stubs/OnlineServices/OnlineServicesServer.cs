// Stand-in for the vendor's online services, on one HTTP prefix such as http://127.0.0.1:8732/
// (the program's OnlineServicesBaseUrl, and its AnalysisServiceUrl, FeedbackServiceUrl,
// AnalyticsUrl, NewsServerUrl and UpdateCheckUrl under it):
//   POST Services/License/CheckLicense  licence check: every VIP code is refused (IsValid false)
//   POST Services/Analysis/AnalyzeSong, Services/Analysis/AnalyzeSong10   the analysis service
//        (AnalysisService: a bare JSON SongAnalysisRequest, refused with IsLicenseValid false;
//        a body that is not a request gets 400)
//   GET  Services/Analysis/LatestAlgorithmVersions   the analysis algorithm versions
//   POST api/feedback                   crash, error and user feedback reports
//   POST collect                        analytics hits
//   POST api/v1/appusage                usage metrics
//   GET  api/news/unreadcount, api/news/channels/searchbyvipcode, news   the news feed (no news)
//   GET  api/update                     update check: no update
// Analysis requests are counted in AnalysisRequestCount. Every other request is stored in
// Received and, for POSTs, as a file under the store folder (<store>/<path>/<time>-<n>.txt).
// An unknown path gets 404.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using IxleLia.Analysis5.Contracts;

namespace OnlineServices
{
    public sealed class OnlineServicesServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IAnalysisService _analysisService = new AnalysisService();
        private readonly string _storeFolder;
        private readonly Thread _thread;
        private int _count;

        public OnlineServicesServer(string prefix, string storeFolder)
        {
            _storeFolder = storeFolder;
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Online services stand-in" };
            _thread.Start();
        }

        /// <summary>
        /// Each request as it came: method, path (without the prefix's path) and body.
        /// </summary>
        public BlockingCollection<ReceivedRequest> Received { get; } = new BlockingCollection<ReceivedRequest>();

        /// <summary>
        /// The number of analysis requests answered.
        /// </summary>
        public int AnalysisRequestCount { get; private set; }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception exception) when (exception is HttpListenerException || exception is ObjectDisposedException || exception is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine(exception);
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Trim('/');
            var operation = path.Substring(path.LastIndexOf('/') + 1);
            if (path.EndsWith("Services/Analysis/" + operation, StringComparison.OrdinalIgnoreCase))
            {
                HandleAnalysis(context, operation);
                return;
            }

            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var received = new ReceivedRequest(request.HttpMethod, path, request.Url.Query, body);
            if (request.HttpMethod == "POST")
            {
                Store(received);
            }
            Received.Add(received);

            if (request.HttpMethod == "POST" && path.EndsWith("Services/License/CheckLicense", StringComparison.OrdinalIgnoreCase))
            {
                var licenseRequest = (LicenseCheckRequest)new DataContractJsonSerializer(typeof(LicenseCheckRequest)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(body)));
                WriteJson(context, typeof(LicenseCheckResult), Refuse(licenseRequest));
            }
            else if (request.HttpMethod == "POST" && (path.EndsWith("api/feedback", StringComparison.OrdinalIgnoreCase)
                                                      || path.EndsWith("collect", StringComparison.OrdinalIgnoreCase)
                                                      || path.EndsWith("api/v1/appusage", StringComparison.OrdinalIgnoreCase)))
            {
                context.Response.StatusCode = 200;
            }
            else if (request.HttpMethod == "GET" && path.EndsWith("api/news/unreadcount", StringComparison.OrdinalIgnoreCase))
            {
                WriteText(context, "application/json", "{\"UnreadCount\":0}");
            }
            else if (request.HttpMethod == "GET" && path.EndsWith("api/news/channels/searchbyvipcode", StringComparison.OrdinalIgnoreCase))
            {
                // No VIP code has a private channel here.
                WriteText(context, "application/json", "{\"channelName\":null}");
            }
            else if (request.HttpMethod == "GET" && path.EndsWith("news", StringComparison.OrdinalIgnoreCase))
            {
                WriteText(context, "text/html", "<html><body><p>No news.</p></body></html>");
            }
            else if (request.HttpMethod == "GET" && path.EndsWith("api/update", StringComparison.OrdinalIgnoreCase))
            {
                WriteText(context, "application/json", "{\"Availability\":\"NoneAvailable\"}");
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private void HandleAnalysis(HttpListenerContext context, string operation)
        {
            var request = context.Request;
            if (request.HttpMethod == "POST" && (operation == "AnalyzeSong" || operation == "AnalyzeSong10"))
            {
                SongAnalysisRequest analysisRequest;
                try
                {
                    analysisRequest = (SongAnalysisRequest)new DataContractJsonSerializer(typeof(SongAnalysisRequest)).ReadObject(request.InputStream);
                }
                catch (SerializationException)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                if (analysisRequest == null)
                {
                    context.Response.StatusCode = 400;
                    return;
                }

                var result = operation == "AnalyzeSong10" ? _analysisService.AnalyzeSong10(analysisRequest) : _analysisService.AnalyzeSong(analysisRequest);
                AnalysisRequestCount++;
                WriteJson(context, typeof(SongAnalysisResult), result);
            }
            else if (request.HttpMethod == "GET" && operation == "LatestAlgorithmVersions")
            {
                WriteJson(context, typeof(AlgorithmVersionsResult), _analysisService.GetLatestAlgorithmVersions());
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        /// <summary>
        /// This stand-in has no membership records, so it can confirm no VIP code.
        /// </summary>
        private static LicenseCheckResult Refuse(LicenseCheckRequest request)
        {
            return new LicenseCheckResult
            {
                IsValid = false,
                InvalidLicenseCode = "GeneralInvalid",
                LicenseMessage = string.IsNullOrEmpty(request?.VIPCode) ? "No VIP code was given." : "The VIP code is not valid."
            };
        }

        private void Store(ReceivedRequest received)
        {
            if (_storeFolder == null)
            {
                return;
            }

            var folder = Path.Combine(_storeFolder, received.Path.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(folder);
            var name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Interlocked.Increment(ref _count) + ".txt";
            File.WriteAllText(Path.Combine(folder, name), received.Body);
        }

        private static void WriteJson(HttpListenerContext context, Type type, object value)
        {
            var stream = new MemoryStream();
            new DataContractJsonSerializer(type).WriteObject(stream, value);
            context.Response.ContentType = "application/json";
            var bytes = stream.ToArray();
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteText(HttpListenerContext context, string contentType, string text)
        {
            context.Response.ContentType = contentType;
            var bytes = Encoding.UTF8.GetBytes(text);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }

    public class ReceivedRequest
    {
        public ReceivedRequest(string method, string path, string query, string body)
        {
            Method = method;
            Path = path;
            Query = query;
            Body = body;
        }

        public string Method { get; }
        public string Path { get; }
        public string Query { get; }
        public string Body { get; }
    }
}
