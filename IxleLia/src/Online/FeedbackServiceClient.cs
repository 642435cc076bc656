using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using IxleLia.Analysis5.Contracts;
using IxleLia.Framework;
using IxleLia.Services;
using System.ServiceModel.Description;
using System.ServiceModel.Web;

namespace IxleLia.Online
{
	/// <summary>
	/// Feedback client. Transport security can be turned off for plain-HTTP endpoints.
	/// </summary>
	class FeedbackServiceClient : ClientBase<IUserFeedbackService>, IUserFeedbackService, IDisposable
	{
		public FeedbackServiceClient(EndpointAddress endpointAddress, bool useTransportSecurity = true) : base(CreateBinding(useTransportSecurity), endpointAddress)
		{
			ChannelFactory.Endpoint.Behaviors.Add(new WebHttpBehavior());
			// 1.5 minutes, matching the binding's SendTimeout.
			SetTimeout(TimeSpan.FromMinutes(1.5));
		}

		/// <summary>
		/// Wrapped in a CustomBinding so the HTTP transport element can be changed; WebHttpBinding
		/// does not expose KeepAlive.
		/// </summary>
		static Binding CreateBinding(bool useTransportSecurity = true)
		{
			var httpBinding = new WebHttpBinding()
			{
				Security =
				{
					Mode = useTransportSecurity ? WebHttpSecurityMode.Transport : WebHttpSecurityMode.None,
					Transport = {ClientCredentialType = HttpClientCredentialType.None}
				},
			};

			var binding = new CustomBinding(httpBinding);
			binding.SendTimeout = TimeSpan.FromMinutes(1.5);
			var httpTransportElement = binding.Elements.Find<HttpTransportBindingElement>();
			// Each call opens a new connection, so no pooled connection is reused between feedback
			// calls.
			httpTransportElement.KeepAliveEnabled = false;

			return binding;
		}

		void SetTimeout(TimeSpan timeout)
		{
			((IContextChannel) Channel).OperationTimeout = timeout;
		}

		public FeedbackResponse Feedback(FeedbackDto feedbackDto)
		{
			return Channel.Feedback(feedbackDto);
		}

		/// <summary>
		/// A public Dispose, unlike the other clients, so callers can dispose it without casting to
		/// IDisposable.
		/// </summary>
		public void Dispose()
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
	}
}
