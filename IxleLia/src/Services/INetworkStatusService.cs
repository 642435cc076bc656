using System;

namespace IxleLia.Services
{
	public interface INetworkStatusService
	{
		/// <summary>
		/// Raised when the result behind IsInternetConnectionUp may have changed.
		/// </summary>
		event EventHandler<EventArgs> StatusChanged;
		bool IsInternetConnectionUp { get; }
		void Recheck();
	}
}
