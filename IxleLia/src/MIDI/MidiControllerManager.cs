/*
 * Keeps one MidiController for each MIDI input device installed. Started with the application, it
 * builds controllers for the devices present, and whenever the device list changes (announced by
 * SystemEventsListener) it unloads the controllers of devices that are gone and builds controllers
 * for new ones. Each controller publishes its device's notes as MidiInputMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using IxleLia.Framework;
using IxleLia.Messages;
using IxleLia.Services;

namespace IxleLia.MIDI
{
    public class MidiControllerManager : IStartable
    {
        private readonly Messenger _messenger;
        private readonly IMidiLoggingService _loggingService;
        private readonly List<MidiController> _controllers = new List<MidiController>();
        private readonly object _lock = new object();

        public MidiControllerManager(Messenger messenger, IMidiLoggingService loggingService)
        {
            _messenger = messenger;
            _loggingService = loggingService;
        }

        public IList<MidiController> Controllers
        {
            get { lock (_lock) { return _controllers.ToList(); } }
        }

        public void Start()
        {
            _messenger.Messages<MidiDevicesChangedMessage>().Subscribe(message => RefreshControllers());
            RefreshControllers();
        }

        public void RefreshControllers()
        {
            lock (_lock)
            {
                var devices = Midi.InputDevice.InstalledDevices;

                foreach (var controller in _controllers.Where(c => !devices.Contains(c.Device)).ToList())
                {
                    _loggingService.Log("Device removed: {0}", controller.DeviceName);
                    controller.Unload();
                    _controllers.Remove(controller);
                }

                foreach (var device in devices.Where(d => _controllers.All(c => c.Device != d)).ToList())
                {
                    _controllers.Add(new MidiController(device, _messenger, _loggingService));
                }
            }
        }
    }
}
