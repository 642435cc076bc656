// Stand-in for midi-dot-net (InputDevice): a MIDI input that raises NoteOn, NoteOff and
// ControlChange while it is open and receiving. No hardware is reached: Plug makes a stand-in
// device that Receive feeds with messages, as the device's driver would.
using System;
using System.Collections.ObjectModel;

namespace Midi
{
    public class InputDevice : DeviceBase
    {
        public delegate void NoteOnHandler(NoteOnMessage msg);

        public delegate void NoteOffHandler(NoteOffMessage msg);

        public delegate void ControlChangeHandler(ControlChangeMessage msg);

        private static readonly DeviceList<InputDevice> Devices = new DeviceList<InputDevice>();

        private InputDevice(string name) : base(name)
        {
        }

        public event NoteOnHandler NoteOn;

        public event NoteOffHandler NoteOff;

        public event ControlChangeHandler ControlChange;

        /// <summary>
        /// The devices found by the last FetchInstalledDevices (fetched on first use).
        /// </summary>
        public static ReadOnlyCollection<InputDevice> InstalledDevices => Devices.Installed;

        public static void FetchInstalledDevices() => Devices.Fetch();

        /// <summary>
        /// Stand-in only: connects a device with this name. It is listed after the next
        /// FetchInstalledDevices.
        /// </summary>
        public static InputDevice Plug(string name)
        {
            var device = new InputDevice(name);
            Devices.Plug(device);
            return device;
        }

        /// <summary>
        /// Stand-in only: disconnects the device. It leaves the list at the next
        /// FetchInstalledDevices.
        /// </summary>
        public static void Unplug(InputDevice device) => Devices.Unplug(device);

        public bool IsReceiving { get; private set; }

        /// <summary>
        /// Closing also stops receiving.
        /// </summary>
        protected override void OnClosing()
        {
            IsReceiving = false;
        }

        public void StartReceiving(Clock clock)
        {
            lock (_lock)
            {
                if (!IsOpen)
                    throw new InvalidOperationException("device not open");
                if (IsReceiving)
                    throw new InvalidOperationException("device already receiving");
                IsReceiving = true;
            }
        }

        public void StopReceiving()
        {
            lock (_lock)
            {
                if (!IsReceiving)
                    throw new InvalidOperationException("device not receiving");
                IsReceiving = false;
            }
        }

        public void RemoveAllEventHandlers()
        {
            NoteOn = null;
            NoteOff = null;
            ControlChange = null;
        }

        /// <summary>
        /// Stand-in only: the device delivers a message, stamped with the time it arrives, to the
        /// matching event on the calling thread. Returns false, raising nothing, when the device is
        /// not open and receiving.
        /// </summary>
        public bool Receive(Message message)
        {
            if (!IsReceiving)
                return false;
            message.DateTime = DateTime.Now;
            switch (message)
            {
                case NoteOnMessage noteOn:
                    NoteOn?.Invoke(noteOn);
                    break;
                case NoteOffMessage noteOff:
                    NoteOff?.Invoke(noteOff);
                    break;
                case ControlChangeMessage controlChange:
                    ControlChange?.Invoke(controlChange);
                    break;
                default:
                    throw new ArgumentException("Unsupported message type " + message.GetType().Name, nameof(message));
            }
            return true;
        }
    }
}
