/*
 * Tells whether the computer has a network connection, as the operating system reports it, and
 * raises StatusChanged when that changes (or when Recheck finds it changed).
 */
using System;
using System.Net.NetworkInformation;

namespace IxleLia.Services
{
    public class NetworkStatusService : INetworkStatusService, IService
    {
        private volatile bool _isInternetConnectionUp;

        public NetworkStatusService()
        {
            _isInternetConnectionUp = NetworkInterface.GetIsNetworkAvailable();
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => Update(e.IsAvailable);
        }

        public event EventHandler<EventArgs> StatusChanged;

        public bool IsInternetConnectionUp => _isInternetConnectionUp;

        public void Recheck()
        {
            Update(NetworkInterface.GetIsNetworkAvailable());
        }

        private void Update(bool isUp)
        {
            if (_isInternetConnectionUp == isUp)
            {
                return;
            }

            _isInternetConnectionUp = isUp;
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
