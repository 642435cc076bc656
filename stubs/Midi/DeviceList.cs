// Stand-in for midi-dot-net: the list of devices "plugged into" the machine. No MIDI hardware is
// reached, so the list starts empty; Plug and Unplug change it, and InstalledDevices shows it as of
// the last FetchInstalledDevices, as a real device list does between refreshes.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Midi
{
    internal sealed class DeviceList<T> where T : DeviceBase
    {
        private readonly List<T> _plugged = new List<T>();
        private ReadOnlyCollection<T> _installed;

        public ReadOnlyCollection<T> Installed
        {
            get
            {
                lock (_plugged)
                    return _installed ?? (_installed = new List<T>(_plugged).AsReadOnly());
            }
        }

        public void Fetch()
        {
            lock (_plugged)
                _installed = new List<T>(_plugged).AsReadOnly();
        }

        public void Plug(T device)
        {
            lock (_plugged)
                _plugged.Add(device);
        }

        public void Unplug(T device)
        {
            lock (_plugged)
                _plugged.Remove(device);
        }
    }
}
