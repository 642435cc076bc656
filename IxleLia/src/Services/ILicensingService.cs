using System;
using IxleLia.Framework;
using System.Threading.Tasks;

namespace IxleLia.Services
{
	/// <summary>
	/// The licensing service contains all the account plan information
	/// such as if the user can run analysis.
	/// </summary>
	public interface ILicensingService : System.ComponentModel.INotifyPropertyChanged
	{
		string LicenseKey { get; }
		bool IsLicenseKeySpecified { get; }

		/// <summary>
		/// Indicates whether or not the plan includes the ability to 
		/// use 3rd party analysis.
		/// </summary>
		bool IsAnalysisEnabled { get; }

		ApplicationUpdateInfo UpdateInfo { get; }
		ActivationStatus ActivationStatus { get; }
		/// <summary>
		/// Observable counterpart to ActivationStatus, for subscribers that need every change.
		/// </summary>
		IObservable<ActivationStatus> ActivationStatusChanged { get; }
		Task<ActivationStatus> CheckAndSetLicense(string vipCode);
		Task<ActivationStatus> RecheckLicense();
		/// <summary>
		/// reason is a caller-supplied string explaining the invalidation.
		/// </summary>
		void InvalidateLicense(string reason);
		string GetLastLanravanVersionLicense();
	}
}
