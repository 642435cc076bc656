using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IxleLia.Framework.Extensions;

namespace IxleLia.AppAnalytics
{
	/// <summary>
	/// Builds Measurement Protocol hits for a web analytics service and sends them through a
	/// RequestQueue, so logging calls never block on the network.
	/// </summary>
	public class AnalyticsReportingClient : IDisposable
	{
		public AnalyticsReportingClient(string trackingId, string clientId, string applicationName, string applicationVersion, string offlineEventsStoragePath)
		{
			_trackingId = trackingId;
			_clientId = clientId;
			_applicationName = applicationName;
			_applicationVersion = applicationVersion;
			_isReportingEnabled = true;

			_client = new HttpClient
			{
				BaseAddress = new Uri(Properties.Settings.Default.AnalyticsUrl),
				DefaultRequestHeaders = { { "User-Agent", $"AnalyticsReportingClient/1.0 ({GetWindowsVersion()})" } },
				Timeout = TimeSpan.FromSeconds(8)
			};


			// Unsent hits are saved under offlineEventsStoragePath on Dispose; Startup is called
			// without offline replay here, so saved files are picked up only after the first
			// successful send.
			_requestQueue = new RequestQueue<List<KeyValuePair<string, string>>>(offlineEventsStoragePath, PostEvent);
			_requestQueue.Startup();

		}

		/// <summary>
		/// Runs on the queue's worker thread; an exception from Wait makes the queue retry the same
		/// payload with growing delays.
		/// </summary>
		void PostEvent(List<KeyValuePair<string, string>> payload, TimeSpan costsLongerThanRealTime)
		{
			// Queue time under 50 ms is left out; otherwise it goes as "qt", e.g. a hit held 3.2 s
			// sends qt=3200.
			int msec = (int)costsLongerThanRealTime.TotalMilliseconds;
			_client.PostAsync(
				"",
				new FormUrlEncodedContent(
					msec < 50 ? payload : payload.Concat(new[] { new KeyValuePair<string, string>("qt", msec.ToString()) })))
					.Wait();
		}

		string GetScreenResolutionString()
		{
			return SystemParameters.PrimaryScreenWidth + "x" + SystemParameters.PrimaryScreenHeight;
		}
		static readonly Task Completed = Task.FromResult(true);

		private readonly string _trackingId;
		private readonly string _clientId;
		private readonly string _applicationName;
		private readonly string _applicationVersion;
		private readonly HttpClient _client;
		private string _screenResolution;
		private string _language;
		private string _viewportSize;
		private ConcurrentDictionary<int, string> _customDimensions = new ConcurrentDictionary<int, string>();
		private volatile bool _isReportingEnabled;
		private RequestQueue<List<KeyValuePair<string, string>>> _requestQueue;

		public string Language
		{ 
			get { return _language; }
			// Interlocked.Exchange publishes the new reference so PreparePayload on other threads
			// sees a whole value.
			set { Interlocked.Exchange(ref _language, value); }
		}

		public bool IsReportingEnabled
		{ 
			get { return _isReportingEnabled; }
			set { _isReportingEnabled = value; }
		}

		public string ViewportSize
		{
			get { return _viewportSize; }
			set { Interlocked.Exchange(ref _viewportSize, value); }
		} 

		string GetWindowsVersion()
		{
			// Gives e.g. "Windows NT 10.0; WOW64" on a 64-bit OS and "Windows NT 6.1; " on 32-bit.
			return "Windows NT " + Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor + "; " + (Environment.Is64BitOperatingSystem ? "WOW64" : "");
		}

		/// <summary>
		/// Names are lowercased into the "t" parameter, so they must keep matching the protocol's
		/// hit type values.
		/// </summary>
		enum HitType
		{
			PageView,
			AppView,
			Event,
			Transaction,
			Item,
			Social,
			Exception,
			Timing
		}

		public void LogSessionStart()
		{				 
			// "sc" is the session-control parameter; "t" is already the hit type.
			Log(HitType.AppView, new { sc = "start" });
		}

		public void LogSessionEnd(IDictionary<int, int> customMetrics = null )
		{
			Log(HitType.AppView, new { sc = "end" }, customMetrics: customMetrics);
		}

		public void LogPageView(string pageName)
		{
			Log(HitType.AppView, new { p = pageName });
		}

		public void LogEventStringValue(string category, string action, string label = null, string value = null, string pageName = null, IDictionary<int, string> customDimensions = null, IDictionary<int, int> customMetrics = null, bool nonInteractive = false)
		{
			Log(HitType.Event, new { ec = category, ea = action, el = label, ev = value, dp = pageName, ni = nonInteractive ? "1" : null }, customDimensions, customMetrics);
		}

		public void LogEvent(string category, string action, string label = null, int? value = null, string pageName = null, IDictionary<int, string> customDimensions = null, IDictionary<int, int> customMetrics = null, bool nonInteractive = false)
		{
			Log(HitType.Event, new { ec = category, ea = action, el = label, ev = value, dp = pageName, ni = nonInteractive ? "1" : null }, customDimensions, customMetrics);
		}

		public void LogException(Exception ex, bool isFatal, string pageName = null)
		{
			string description = GetDescriptionForLogging(ex);
			LogException(description, isFatal, pageName);
		}

		string GetDescriptionForLogging(Exception exception)
		{
			// Only the first inner exception of an AggregateException is reported.
			if (exception is AggregateException && exception.InnerException != null)
			{
				exception = exception.InnerException;
			}
			return exception.GetType().Name + ":" + exception.Message;
		}

		public void LogException(string description, bool isFatal, string pageName = null)
		{
			// Cuts the description to at most 150 characters; shorter text is kept whole. A null
			// description throws here.
			description = description.Substring(0, Math.Min(description.Length, 150));
			Log(HitType.Exception, new { exd = description, exf = isFatal ? 1 : 0 });
		}

		void Log(HitType hitType, object parameterDictionary, IDictionary<int, string> customDimensions = null, IDictionary<int, int> customMetrics = null)
		{
			// When reporting is off, hits are dropped, not queued.
			if (!_isReportingEnabled)
			{
				return;
			}

			var payload = PreparePayload(hitType, parameterDictionary, customDimensions, customMetrics);

			_requestQueue.Post(payload);
		}

		private List<KeyValuePair<string, string>> PreparePayload(HitType hitType, object parameterDictionary, IDictionary<int, string> customDimensions, IDictionary<int, int> customMetrics)
		{
			var pairs = new List<KeyValuePair<string, string>>();

			AddParameter(pairs, "v", "1");
			AddParameter(pairs, "tid", _trackingId);
			AddParameter(pairs, "cid", _clientId);
			AddParameter(pairs, "t", hitType.ToString().ToLowerInvariant());
			AddParameter(pairs, "an", _applicationName);
			AddParameter(pairs, "av", _applicationVersion);
			// Read from the screen when the first hit is sent.
			AddParameter(pairs, "sr", _screenResolution ?? (_screenResolution = GetScreenResolutionString()));
			// Read once into a local so a concurrent setter cannot change the value between the
			// check and the add.
			var language = Language; if (!string.IsNullOrEmpty(language)) { AddParameter(pairs, "ul", language); }
			var vp = ViewportSize; if (!string.IsNullOrEmpty(vp)) { AddParameter(pairs, "vp", vp); }

			// Anonymous-object properties become form fields; null values are skipped, so optional
			// arguments left null are never sent.
			pairs.AddRange(parameterDictionary.GetPropertyValues()
				.Where(kv => kv.Value != null)
				.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value.ToString())));

			if (customDimensions != null)
			{
				pairs.AddRange(customDimensions
					.Where(kv => kv.Value != null)
					.Select(kv => new KeyValuePair<string, string>("cd" + kv.Key, kv.Value)));
			}

			if (customMetrics != null)
			{
				pairs.AddRange(customMetrics
					.Where(kv => kv.Value != null)
					.Select(kv => new KeyValuePair<string, string>("cm" + kv.Key, kv.Value.ToString() )));
			}

			return pairs;

		}
		static void AddParameter(List<KeyValuePair<string, string>> values, string key, string value)
		{
			values.Add(new KeyValuePair<string, string>(key, value));
		}

		/// <summary>
		/// Shutdown saves hits still queued to disk instead of sending them.
		/// </summary>
		public void Dispose()
		{
			// Hits logged after the queue has shut down (e.g. while pending file updates are
			// retried at exit) are dropped, as when reporting is off; posting them would throw.
			_isReportingEnabled = false;
			_requestQueue.Shutdown();
		}
	}
}
