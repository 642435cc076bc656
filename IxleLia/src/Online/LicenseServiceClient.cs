using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using IxleLia.Analysis5.Contracts;
using IxleLia.Framework;
using IxleLia.Services;
using LicenseCheckResult = IxleLia.Analysis5.Contracts.LicenseCheckResult;

namespace IxleLia.Online
{
	/// <summary>
	/// REST/JSON license check, over HTTPS unless the configured address is plain http (the local
	/// stand-in). It sets no OperationTimeout, so the WCF default applies.
	/// </summary>
	class LicenseServiceClient : ClientBase<ILicenseServiceAsync>, ILicenseServiceClient, IDisposable
	{
		public LicenseServiceClient(EndpointAddress endpointAddress) : base(CreateBinding(endpointAddress), endpointAddress)
		{
			ChannelFactory.Endpoint.Behaviors.Add(new WebHttpBehavior());
		}

		static System.ServiceModel.Channels.Binding CreateBinding(EndpointAddress endpointAddress)
		{
			return new WebHttpBinding
			{
				Security =
				{
					Mode = endpointAddress.Uri.Scheme == Uri.UriSchemeHttp ? WebHttpSecurityMode.None : WebHttpSecurityMode.Transport,
					Transport = {ClientCredentialType = HttpClientCredentialType.None}
				},
				MaxReceivedMessageSize = 524288
			};
		}

		/// <summary>
		/// Aborts a faulted channel or one whose Close fails; other exceptions are rethrown after
		/// the abort.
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

		/// <summary>
		/// Sync and Begin/End forms both pass straight to the channel.
		/// </summary>
		public LicenseCheckResult CheckLicense(LicenseCheckRequest request)
		{
			return Channel.CheckLicense(request);
		}

		public IAsyncResult BeginCheckLicense(LicenseCheckRequest request, AsyncCallback callback, object state)
		{
			return Channel.BeginCheckLicense(request, callback, state);
		}

		public LicenseCheckResult EndCheckLicense(IAsyncResult result)
		{
			return Channel.EndCheckLicense(result);
		}
	}
}
