// Stand-in for the remote analysis service: the HTTP end of it. It serves AnalysisService at a
// prefix such as http://127.0.0.1:8731/Services/Analysis/ the way the service's REST contract
// names them: POST AnalyzeSong and AnalyzeSong10 with a bare JSON SongAnalysisRequest, GET
// LatestAlgorithmVersions; the answers are JSON in the contract's form. A body that is not a
// request gets 400, an unknown path 404.
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using IxleLia.Analysis5.Contracts;

namespace AnalysisServer
{
    public sealed class AnalysisHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IAnalysisService _service;
        private readonly Thread _thread;

        public AnalysisHttpServer(string prefix, IAnalysisService service)
        {
            _service = service;
            _listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "Analysis server" };
            _thread.Start();
        }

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
            var operation = request.Url.AbsolutePath.TrimEnd('/');
            operation = operation.Substring(operation.LastIndexOf('/') + 1);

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

                var result = operation == "AnalyzeSong10" ? _service.AnalyzeSong10(analysisRequest) : _service.AnalyzeSong(analysisRequest);
                AnalysisRequestCount++;
                Write(context.Response, result);
            }
            else if (request.HttpMethod == "GET" && operation == "LatestAlgorithmVersions")
            {
                Write(context.Response, _service.GetLatestAlgorithmVersions());
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private static void Write<T>(HttpListenerResponse response, T value)
        {
            using (var buffer = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(buffer, value);
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = buffer.Length;
                buffer.Position = 0;
                buffer.CopyTo(response.OutputStream);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
