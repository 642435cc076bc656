// Stand-in for midi-dot-net (OutputDevice): a MIDI output that can be opened, closed and told to
// silence its notes. No hardware is reached: Plug makes a stand-in device, listed like the inputs.
using System;
using System.Collections.ObjectModel;

namespace Midi
{
    public class OutputDevice : DeviceBase
    {
        private static readonly DeviceList<OutputDevice> Devices = new DeviceList<OutputDevice>();

        private OutputDevice(string name) : base(name)
        {
        }

        public static ReadOnlyCollection<OutputDevice> InstalledDevices => Devices.Installed;

        public static void FetchInstalledDevices() => Devices.Fetch();

        /// <summary>
        /// Stand-in only: connects an output with this name, listed after the next
        /// FetchInstalledDevices.
        /// </summary>
        public static OutputDevice Plug(string name)
        {
            var device = new OutputDevice(name);
            Devices.Plug(device);
            return device;
        }

        public static void Unplug(OutputDevice device) => Devices.Unplug(device);

        public void SilenceAllNotes()
        {
            lock (_lock)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("device not open");
            }
        }
    }
}
