using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using IxleLia.Analysis5.Contracts;
using IxleLia.Framework;
using IxleLia.Services;
using System.Runtime.Serialization.Json;
using Autofac.Features.OwnedInstances;
using IxleLia.Audio;
using System.ServiceModel.Channels;
using Danceability.AudioEngine;

namespace IxleLia.Online
{
	/// <summary>
	/// REST/JSON client for the analysis service over HTTPS with no client credentials.
	/// </summary>
	public class AnalysisServiceClient : ClientBase<IAnalysisServiceAsync>, IAnalysisServiceClient, IDisposable
	{
		public AnalysisServiceClient(EndpointAddress endpointAddress) : base(CreateBinding(), endpointAddress)
		{
			ChannelFactory.Endpoint.Behaviors.Add(new WebHttpBehavior());
			// Two minutes per call, to allow for server-side analysis of large requests.
			SetTimeout(TimeSpan.FromMinutes(2.0));
		}

		void SetTimeout(TimeSpan timeout)
		{
			((IContextChannel)Channel).OperationTimeout = timeout;
		}

		static Binding CreateBinding()
		{
			return new WebHttpBinding
			{
				Security =
				{
					Mode = WebHttpSecurityMode.Transport,
					Transport = {ClientCredentialType = HttpClientCredentialType.None}
				},
				MaxReceivedMessageSize = 524288
			};
		}

		/// <summary>
		/// A faulted channel cannot be closed, so it is aborted. Close can throw, and Abort then
		/// releases the channel. Only unexpected exceptions are rethrown.
		/// </summary>
		void IDisposable.Dispose()
		{
			try
			{
				if (State == CommunicationState.Faulted)
				{
					Abort();
				}
				else
				{
					Close();
				}
			}
			catch (CommunicationException)
			{
				Abort();
			}
			catch (TimeoutException)
			{
				Abort();
			}
			catch (Exception)
			{
				Abort();
				throw;
			}
		}

		public SongAnalysisResult AnalyzeSong(SongAnalysisRequest request)
		{
			return Channel.AnalyzeSong(request);
		}

		public AlgorithmVersionsResult GetLatestAlgorithmVersions()
		{
			return Channel.GetLatestAlgorithmVersions();
		}

		public IAsyncResult BeginGetLatestAlgorithmVersions(AsyncCallback callback, object state)
		{
			return Channel.BeginGetLatestAlgorithmVersions(callback, state);
		}

		public IAsyncResult BeginAnalyzeSong(SongAnalysisRequest request, AsyncCallback callback, object state)
		{
			return Channel.BeginAnalyzeSong(request, callback, state);
		}

		public AlgorithmVersionsResult EndGetLatestAlgorithmVersions(IAsyncResult result)
		{
			return Channel.EndGetLatestAlgorithmVersions(result);
		}

		public SongAnalysisResult EndAnalyzeSong(IAsyncResult result)
		{
			return Channel.EndAnalyzeSong(result);
		}
	}
}
