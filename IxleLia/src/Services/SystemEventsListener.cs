using System;
using System.Linq;
using System.Management;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Interop;
using Autofac;
using Midi;
using IxleLia.Audio;
using IxleLia.Framework;
using IxleLia.Framework.UI.Win32;
using IxleLia.Messages;
using IxleLia.UI.Helpers;

namespace IxleLia.Services
{
    /// <summary>
    /// Listens for window messages, WMI disk partition events and a MIDI device poll, and turns
    /// them into messenger notifications.
    /// </summary>
    public class SystemEventsListener : IStartable
    {
        private const int WM_DEVICECHANGE = 0x219; // Usb notify
        private const int WM_DESTROY = 2; // Window Handle Destroyed (Application Shutting Down)
        private ManagementEventWatcher _eventWatcherCreation;
        private ManagementEventWatcher _eventWatcherDeletion;
        private bool _ignoreUSBChanges;
        private readonly Messenger _messenger;

        public SystemEventsListener(Messenger messenger)
        {
            _messenger = messenger;
        }

        public void Start()
        {
            // A broadcast listener window is needed so WM_DEVICECHANGE and the custom show-me
            // message reach WndProc.
            HwndSourceHelpers.CreateBroadcastListenerWindow().AddHook(WndProc);
            SetUsbDriveListener();
            // Every 10 seconds the MIDI device list is fetched again, and a message is published
            // only when the count changed.
            Observable.Interval(TimeSpan.FromSeconds(10)).Subscribe(i =>
            {
                var amount = Midi.InputDevice.InstalledDevices.Count;
                Midi.InputDevice.FetchInstalledDevices();
                if (amount != Midi.InputDevice.InstalledDevices.Count)
                    _messenger.Publish(new MidiDevicesChangedMessage
                    { BeforeCount = amount, AfterCount = Midi.InputDevice.InstalledDevices.Count });
            });
        }

        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_DESTROY:
                    HandleShutdown();
                    break;
                case WM_DEVICECHANGE:
                    HandleDeviceChange();
                    break;
            }

            // Handle messages...
            if (Application.Current != null && Application.Current.MainWindow != null &&
                msg == NativeMethods.WM_SHOWME)
            {
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    Application.Current.MainWindow.WindowState = WindowState.Maximized;
                }

                Application.Current.MainWindow.Activate();

                // Toggling Topmost on and off raises the window above others without leaving it
                // pinned on top.
                Application.Current.MainWindow.Topmost = true;
                Application.Current.MainWindow.Topmost = false;

                Application.Current.MainWindow.Focus();
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Stops both WMI watchers on window destruction; any failure is swallowed so shutdown goes
        /// on.
        /// </summary>
        void HandleShutdown()
        {
            try
            {
                _eventWatcherCreation.Stop();
                _eventWatcherDeletion.Stop();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Device change messages arrive in bursts; the flag lets only the first one through until
        /// the delayed reset clears it.
        /// </summary>
        void HandleDeviceChange()
        {
            if (_ignoreUSBChanges == false)
            {
                RefreshMIDIDevices();
                _messenger.Publish(new UsbDevicesChangedMessage());
                _ignoreUSBChanges = true;
                TurnFlagOff();
            }
        }

        private void TurnFlagOff()
        {
            DelayedExecutionService.DelayedExecute(() => { _ignoreUSBChanges = false; }, 1);
        }

        /// <summary>
        /// The count is read now and compared after the delayed refetch, so a device added or
        /// removed by this change is detected.
        /// </summary>
        void RefreshMIDIDevices()
        {
            var beforeCount = Midi.InputDevice.InstalledDevices.Count;
            DelayedExecutionService.DelayedExecute(() =>
            {
                Midi.InputDevice.FetchInstalledDevices();
                if (beforeCount != Midi.InputDevice.InstalledDevices.Count)
                    _messenger.Publish(new MidiDevicesChangedMessage
                    { BeforeCount = beforeCount, AfterCount = Midi.InputDevice.InstalledDevices.Count });
            }, 1);
        }

        /// <summary>
        /// WMI polls every 2 seconds for partition links being created or deleted, which marks a
        /// USB drive plugged or unplugged; failures to set up are swallowed.
        /// </summary>
        void SetUsbDriveListener()
        {
            try
            {
                var queryCreation = new WqlEventQuery()
                {
                    EventClassName = "__InstanceCreationEvent",
                    WithinInterval = new TimeSpan(0, 0, 2),
                    Condition = @"TargetInstance ISA 'Win32_DiskDriveToDiskPartition'"
                };
                _eventWatcherCreation = new ManagementEventWatcher(queryCreation);
                _eventWatcherCreation.EventArrived +=
                             new EventArrivedEventHandler(USBEventArrived_Creation);
                _eventWatcherCreation.Start();

                var queryDeletion = new WqlEventQuery()
                {
                    EventClassName = "__InstanceDeletionEvent",
                    WithinInterval = new TimeSpan(0, 0, 2),
                    Condition = @"TargetInstance ISA 'Win32_DiskDriveToDiskPartition'  "
                };
                _eventWatcherDeletion = new ManagementEventWatcher(queryDeletion);
                _eventWatcherDeletion.EventArrived +=
                             new EventArrivedEventHandler(USBEventArrived_Deletion);
                _eventWatcherDeletion.Start();
            }
            catch (Exception e)
            {
            }
        }

        void USBEventArrived_Creation(object sender, EventArrivedEventArgs e)
        {
            _messenger.Publish(new UsbDriveChangedMessage() { Plugged = true });
        }


        void USBEventArrived_Deletion(object sender, EventArrivedEventArgs e)
        {
            _messenger.Publish(new UsbDriveChangedMessage() { Plugged = false });
        }
    }
}
