using System;
using Midi;
using IxleLia.MIDI;
using IxleLia.Messages;
using IxleLia.Services;

namespace IxleLia.MIDI
{
	public class MidiController
	{
		/// <summary>
		/// This is a public field rather than an event, so any holder can replace or invoke it.
		/// </summary>
		public EventHandler MappingChanged;

		public string DeviceName {
			get { 
				if (_inputDevice != null) {
					return _inputDevice.Name;
				}
				return string.Empty;
			}
		}

		public Midi.InputDevice Device {
			get { return _inputDevice; }
		}

		private Midi.InputDevice _inputDevice;
		private readonly IxleLia.Framework.Messenger _messenger;
		private Midi.OutputDevice _outputDevice;
		private MidiInputMessage _lastMidiInputMessage;
		private string _errorMessage;
		private readonly IMidiLoggingService _loggingService;

		public string ErrorMessage {
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}

		readonly object _lock = new object();

		public MidiController (Midi.InputDevice inputDevice, IxleLia.Framework.Messenger messenger, IMidiLoggingService loggingService)
		{
			_messenger = messenger;
			_loggingService = loggingService;

			_inputDevice = inputDevice;
			SetController ();
		}

		protected void OnMappingChanged()
		{
			var handler = MappingChanged;

			if (handler != null) {
				handler (this, EventArgs.Empty);
			}
		}

		public void SetController ()
		{
			try {
				if (_inputDevice == null) {
					_loggingService.Log ("SetController: _inputDevice == null");
					return;
				}

				_loggingService.Log ("SetController: {0}", _inputDevice.Name);
				ErrorMessage = null;

				_outputDevice = null;
				// The output device is matched to the input by exact name, so the controller can
				// get output only when both share the same name.
				foreach (var device in Midi.OutputDevice.InstalledDevices) {
					if (device.Name == _inputDevice.Name) {
						_outputDevice = device;
						break;
					}
				}

				try {
					if (!_inputDevice.IsOpen) {
						_loggingService.Log ("Input open: {0}", _inputDevice.Name);
						_inputDevice.Open ();
					}
				} catch (Exception exception) {
					_loggingService.Log ("Error while trying to open inputDevice. Details: {0}", exception);
					// If the input cannot be opened, setup stops before handlers are attached, and
					// the outer catch does not run.
					return;
				}

				try {
					if (_outputDevice != null) {
						if (!_outputDevice.IsOpen) {
							_outputDevice.Open ();
						}
					}
				} catch (Exception ex) {
					var message = ex.Message;
				}

				if (!_inputDevice.IsReceiving) {
					_inputDevice.StartReceiving (null);
					_loggingService.Log ("Start Receiving: {0}", _inputDevice.Name);
				}

				// These handlers are attached on every call. Any earlier subscription is removed
				// first, so calling SetController again does not subscribe them twice.
				_inputDevice.ControlChange -= InputDeviceControlChange;
				_inputDevice.NoteOn -= InputDevice_Note;
				_inputDevice.NoteOff -= InputDevice_Note;
				_inputDevice.ControlChange += InputDeviceControlChange;
				_inputDevice.NoteOn += InputDevice_Note;
				_inputDevice.NoteOff += InputDevice_Note;
			} catch (Exception exception) {
				try {
					Unload ();
				} catch {
				}

				Tracing.TraceHandledError ("Could not open and start receiving from midi device", exception);
			}
		}

		private void InputDeviceControlChange (ControlChangeMessage msg)
		{
			int channel = Convert.ToInt32 (msg.Channel);
			int controlNumber = Convert.ToInt32 (msg.Control);
			int value = Convert.ToInt32 (msg.Value);

			DateTime now = DateTime.Now;

			this._loggingService.Log ("ControlChange: channel({0}), controlNumber({1}), value({2}), time({3})", channel, controlNumber, value, now.ToString ("hh:mm:ss:fff"));
		}

		private void InputDevice_Note (NoteMessage msg)
		{
			try {

				bool isNoteOn = (msg is NoteOnMessage);

				int channel = Convert.ToInt32 (msg.Channel);
				Pitch pitch = msg.Pitch;
				int pitchInt = Convert.ToInt32 (pitch);
				int velocity = Convert.ToInt32 (msg.Velocity);
				DateTime dateTime = DateTime.Now;

				this._loggingService.Log ("Note{0}: channel({1}), pitch({2}), controlNumber({3}), value({4}), time({5})", isNoteOn ? "On" : "Off", channel, pitch, pitchInt, velocity, dateTime);

				// The message is stamped with the same time as the published copy, so timing
				// checks compare consistent clocks.
				msg.DateTime = dateTime;
					
				MidiInputMessage midiInputMessage = new MidiInputMessage () {
					IsNoteOn = isNoteOn,
					Pitch = msg.Pitch,
					Value = velocity,
					Channel = channel,
					ControlNumber = pitchInt,
					MessageType = MidiMessageType.Note,
					DateTime = dateTime
				};

				_messenger.Publish (midiInputMessage);
				// The last message is stored only after a successful publish. IsSameCommand and
				// IsOffMessage compare against it by control number and channel, where a note's
				// pitch acts as its control number.
				_lastMidiInputMessage = midiInputMessage;

			} catch (Exception e) {

				_loggingService.Log ("Error on Note handler: {0} ------------- Trace: {1}", e.Message, e.StackTrace);
			}
		}

		public bool IsSameCommand (ControlChangeMessage message) {

			if (_lastMidiInputMessage != null && _lastMidiInputMessage.ControlNumber == Convert.ToInt32 (message.Control) && _lastMidiInputMessage.Channel == Convert.ToInt32 (message.Channel)) {
			
				// A repeat on the same control and channel within 500 ms counts as the same
				// command.
				return message.DateTime.Subtract (_lastMidiInputMessage.DateTime).TotalMilliseconds < 500;
			}

			return false;
		}

		public bool IsOffMessage (ControlChangeMessage message)
		{
			return this.IsOffMessage (Convert.ToInt32 (message.Control), Convert.ToInt32 (message.Channel), message.Value);
		}

		private bool IsOffMessage (Int32 controlNumber, Int32 channel, Int32 value)
		{
			var isOffMessage = (_lastMidiInputMessage != null && _lastMidiInputMessage.ControlNumber == controlNumber && _lastMidiInputMessage.Channel == channel && value == 0);

			this._loggingService.Log ("IsOffMessage: {0}", isOffMessage);

			return isOffMessage;
		}

		public void Unload ()
		{		
			if (_inputDevice != null) {
				if (_inputDevice.IsOpen) {
					_inputDevice.Close ();
				}

				_inputDevice.ControlChange -= InputDeviceControlChange;
				_inputDevice.NoteOn -= InputDevice_Note;
				_inputDevice.NoteOff -= InputDevice_Note;
				// RemoveAllEventHandlers comes after the explicit unsubscribes, so handlers
				// attached elsewhere are also dropped.
				_inputDevice.RemoveAllEventHandlers ();
				_inputDevice = null;
			}

			if (_outputDevice != null) {
				if (_outputDevice.IsOpen) {
					try {
						_outputDevice.SilenceAllNotes ();
					} catch {
						// When some devices that are not lighting devices are loaded the above method fails. 
					}

					// The second IsOpen check under the lock stops two concurrent Unload calls
					// from closing the device twice.
					lock (_lock) {
						if (_outputDevice.IsOpen) {
							_outputDevice.Close ();
						}
					}

					_outputDevice = null;
				}
			}
		}
	}
}
