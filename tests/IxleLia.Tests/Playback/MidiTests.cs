/*
 * Checks that a MIDI input device plugged in while MidiControllerManager runs becomes a
 * controller, and that its note messages are published on the messenger as MidiInputMessage. After
 * the device is unplugged and the device change is announced again, the controller must be gone
 * and the device closed. Further notes must be refused and must not reach subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Framework;
using IxleLia.Messages;
using IxleLia.MIDI;
using IxleLia.Services;
using Xunit;

namespace IxleLia.Tests.Playback
{
    public class MidiTests
    {
        [Fact]
        public void NotesFromAPluggedInDeviceReachThePianoAndStopWhenItIsUnplugged()
        {
            var messenger = new Messenger();
            var received = new List<MidiInputMessage>();
            // Records every input message the manager publishes, in order.
            messenger.Messages<MidiInputMessage>().Subscribe(received.Add);
            var manager = new MidiControllerManager(messenger, new RecordingMidiLog());
            manager.Start();

            // A unique name keeps this device apart from any other device that is plugged in.
            var device = Midi.InputDevice.Plug("Test keyboard " + Guid.NewGuid());
            try
            {
                // As SystemEventsListener does on a device change.
                Midi.InputDevice.FetchInstalledDevices();
                // The manager is expected to pick up the new device when it sees this message.
                messenger.Publish(new MidiDevicesChangedMessage { BeforeCount = 0, AfterCount = 1 });

                Assert.Contains(manager.Controllers, c => c.Device == device);
                // Receive returns true when the open device accepts the note.
                Assert.True(device.Receive(new Midi.NoteOnMessage(device, Midi.Channel.Channel1, Midi.Pitch.A4, 100)));
                Assert.True(device.Receive(new Midi.NoteOffMessage(device, Midi.Channel.Channel1, Midi.Pitch.A4, 0)));

                // One note-on and then one note-off, both for A4, with the note-on carrying
                // velocity 100.
                Assert.Equal(new[] { true, false }, received.Select(m => m.IsNoteOn));
                Assert.All(received, m => Assert.Equal(Midi.Pitch.A4, m.Pitch));
                Assert.Equal(100, received[0].Value);
            }
            finally
            {
                // This runs in finally, so the device is removed and the change is announced even
                // if an assertion above fails.
                Midi.InputDevice.Unplug(device);
                Midi.InputDevice.FetchInstalledDevices();
                messenger.Publish(new MidiDevicesChangedMessage());
            }

            Assert.DoesNotContain(manager.Controllers, c => c.Device == device);
            Assert.False(device.IsOpen);
            // The unplugged device refuses the note, and the count below stays at the two messages
            // from before.
            Assert.False(device.Receive(new Midi.NoteOnMessage(device, Midi.Channel.Channel1, Midi.Pitch.C4, 100)));
            Assert.Equal(2, received.Count);
        }

        /// <summary>
        /// The program's log writes to the trace with the version of the running program, which a
        /// test host does not have.
        /// </summary>
        private class RecordingMidiLog : IMidiLoggingService
        {
            /// <summary>
            /// Keeps every logged line in memory, so nothing is written to the trace.
            /// </summary>
            public List<string> Lines { get; } = new List<string>();

            public void Log(string text) => Lines.Add(text);

            public void Log(string text, params object[] param) => Lines.Add(string.Format(text, param));
        }
    }
}
