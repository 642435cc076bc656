// Stand-in for midi-dot-net (OutputDevice): a MIDI output that can be opened, closed and told to
// silence its notes. No hardware is reached: Plug makes a stand-in device, listed like the inputs.
using System;
using System.Collections.ObjectModel;

namespace Midi
{
    public class OutputDevice : DeviceBase
    {
        private static readonly DeviceList<OutputDevice> Devices = new DeviceList<OutputDevice>();

        private readonly object _lock = new object();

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

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Stand-in only: how many times SilenceAllNotes has sent note-off for every note.
        /// </summary>
        public int SilenceCount { get; private set; }

        public void Open()
        {
            lock (_lock)
            {
                if (IsOpen)
                    throw new InvalidOperationException("device already open");
                IsOpen = true;
            }
        }

        public void Close()
        {
            lock (_lock)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("device not open");
                IsOpen = false;
            }
        }

        public void SilenceAllNotes()
        {
            lock (_lock)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("device not open");
                SilenceCount++;
            }
        }
    }
}
