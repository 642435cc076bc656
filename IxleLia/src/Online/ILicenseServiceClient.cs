/*
 * The licence server's client as the licensing service uses it: opened, asked once to check a VIP
 * code, then disposed. LicenseServiceClient is the WCF implementation.
 */
using System;
using IxleLia.Analysis5.Contracts;

namespace IxleLia.Online
{
	public interface ILicenseServiceClient : IDisposable
	{
		void Open();

		LicenseCheckResult CheckLicense(LicenseCheckRequest request);

		IAsyncResult BeginCheckLicense(LicenseCheckRequest request, AsyncCallback callback, object state);

		LicenseCheckResult EndCheckLicense(IAsyncResult result);
	}
}
