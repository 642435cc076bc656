using IxleLia.Framework.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace IxleLia.AppAnalytics
{
	/// <summary>
	/// Posts usage metrics as JSON to "api/v1/appusage" under baseUrl, through a RequestQueue with
	/// offline storage.
	/// </summary>
	public class LanravanMetricsClient : IDisposable
	{
		public class Metric
		{
			public string Product { get; set; }
			public string Platform { get; set; }
			public string Version { get; set; }
			public string VipCode { get; set; }
			public int QueueTime { get; set; }
			public MetricValue[] Metrics { get; set; }
		}

		private readonly string _product;
		private readonly string _platform;
		private readonly string _vipCode;
		private readonly string _offlineRequestCache;
		private string _version;
		private RequestQueue<Metric> _requestQueue;

		public LanravanMetricsClient(string baseUrl, string product, string platform, string version, string vipCode, string offlineRequestCache)

		{
			_product = product;
			_platform = platform;
			_version = version;
			_vipCode = vipCode;
			_offlineRequestCache = offlineRequestCache;

			_requestQueue = new RequestQueue<Metric>(offlineRequestCache, (metric, offsetFromRealTime) =>
			{
				// A new HttpClient per send, disposed after each attempt, including retries.
				using (var client = new HttpClient { BaseAddress = new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), new Uri("api/v1/appusage", UriKind.Relative)), Timeout = TimeSpan.FromMinutes(1.5), })
				{
					// Whole minutes the metric waited, e.g. 2 min 50 s gives 2.
					metric.QueueTime = (int)offsetFromRealTime.TotalMinutes;
					// A server error is retried; a metric the server refuses is not sent again.
					using (var response = client.PostAsJsonAsync("", metric).Result)
						if ((int)response.StatusCode >= 500)
							response.EnsureSuccessStatusCode();
				}
			});

			_requestQueue.Startup();
		}

		public void LogMetrics(IEnumerable<MetricValue> metrics)
		{
			// Metrics are copied to an array now, so later changes to the source do not alter the
			// queued report.
			_requestQueue.Post(new Metric()
			{
				Product = _product,
				Platform = _platform,
				Version = _version,
				VipCode = _vipCode,
				Metrics = metrics.ToArray()
			});
		}

		public void Dispose()
		{
			_requestQueue.Shutdown();
		}

	}

	public class MetricValue
	{
		public string Metric { get; set; }
		public int Value { get; set; }
	}
}
