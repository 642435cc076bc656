/*
 * Drives an on-screen piano dialog. Key presses come from view commands, messenger messages or
 * MIDI input, always as "chromatic|chord" strings. DepressKey marks the pressed key, plus the
 * chord's third and fifth in chord modes, sets SelectedKey from the chord name, repaints KeyFills
 * and plays a sound on a new thread. ReleaseKey clears those marks again. CurrentKey follows the
 * player engine's current song and is painted with its own brush. Saving pushes SelectedKey into
 * the stored song and its key segments through the collection manager, then rewrites the file's
 * tags and announces the retag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Framework;
using IxleLia.Data;
using System.Windows;
using System.Windows.Input;
using IxleLia.Domain;
using IxleLia.Services;
using IxleLia.Audio;
using IxleLia.Framework.Conditions;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Reactive.Linq;
using System.Windows.Media;
using IxleLia.MIDI;
using IxleLia.Audio.Tagging;
using IxleLia.Messages;

namespace IxleLia.UI.ViewModels {
	public class PianoKeyViewModel : IxleLia.Framework.UI.DialogViewModel, IDisposable {
		/// <summary>
		/// Keys painted with the natural brush in UpdateKeyFills; every entry must also be a key of
		/// _keyStates, or the lookup there throws.
		/// </summary>
		static readonly string[] NaturalKeys = new [] {
			PianoKeys.C3,
			PianoKeys.D3,
			PianoKeys.E3,
			PianoKeys.F3,
			PianoKeys.G3,
			PianoKeys.A3,
			PianoKeys.B3,
			PianoKeys.C4,
			PianoKeys.D4,
			PianoKeys.E4,
			PianoKeys.F4,
			PianoKeys.G4,
			PianoKeys.A4,
			PianoKeys.B4,
			PianoKeys.C5,
			PianoKeys.D5,
			PianoKeys.E5,
			PianoKeys.F5,
			PianoKeys.G5,
			PianoKeys.A5,
			PianoKeys.B5
		};

		static readonly string[] AccidentalKeys = new [] {
			PianoKeys.CSharp3,
			PianoKeys.DSharp3,
			PianoKeys.FSharp3,
			PianoKeys.GSharp3,
			PianoKeys.ASharp3,
			PianoKeys.CSharp4,
			PianoKeys.DSharp4,
			PianoKeys.FSharp4,
			PianoKeys.GSharp4,
			PianoKeys.ASharp4,
			PianoKeys.CSharp5,
			PianoKeys.DSharp5,
			PianoKeys.FSharp5,
			PianoKeys.GSharp5,
			PianoKeys.ASharp5
		};

		private string _playChord;
		private Dictionary<string, Brush> _keyFills;
		/// <summary>
		/// Pressed flag per chromatic key name, built once from PianoKeys.Chromatic; DepressKey
		/// sets flags, ReleaseKey clears them and UpdateKeyFills reads them.
		/// </summary>
		readonly Dictionary<string, bool> _keyStates;
		private ModeOptionsCollection _modeOptions;
		CamelotKey _currentKey;
		CamelotKey _selectedKey;
		ICollectionManager _collectionManager;
		IDialogService _dialogService;
		IFileUpdateManager _updateManager;
		IAudioFileTagManager _tagManager;
		AudioPlayer _audioPlayer;
		IAudioPlayerService _audioPlayerService;
		Guid? _currentSongId;
		ISettingsProvider _settings;
		Messenger _messenger;
		IDisposable _depressKeySubscription;
		IDisposable _releaseKeySubscription;
		MidiControllerManager _midiManager;
		bool _displayOctaveSettingWarning;
		bool _isMidiWorking;
		/// <summary>
		/// Counts MIDI messages in a row whose pitch has no piano key; any mapped note resets it.
		/// </summary>
		int _noneMsgCount;

		public PianoKeyViewModel(IAudioPlayerService audioPlayerService, ICollectionManager collectionManager, IDialogService dialogService, ISettingsProvider settings, IFileUpdateManager manager, IAudioFileTagManager tagManager, MidiControllerManager midiManager, Messenger messenger,
			Guid? currentSongId) {
			this._audioPlayer = new AudioPlayer();
			this._audioPlayer.EnableGraphEventHandling = false;
			this._midiManager = midiManager;
			this._settings = settings;
			this._audioPlayerService = audioPlayerService;
			this._collectionManager = collectionManager;
			this._dialogService = dialogService;
			this._updateManager = manager;
			this._tagManager = tagManager;
			this._displayOctaveSettingWarning = false;
			this._messenger = messenger;
			this._keyStates = PianoKeys.Chromatic.ToDictionary(k => k, k => false);
			// Initialize reads the engine and _settings, so it runs only after every field above
			// is assigned.
			this.Initialize(currentSongId);
		}

		protected override void OnViewLoaded() {
			base.OnViewLoaded();

			if (this._audioPlayerService != null && this._audioPlayerService.Engine != null) {
				// While the view is loaded the handler keeps CurrentSongId, and through it
				// CurrentKey, in step with whatever song the engine moves to.
				this._audioPlayerService.Engine.PropertyChanged -= this.Engine_PropertyChanged;
				this._audioPlayerService.Engine.PropertyChanged += this.Engine_PropertyChanged;
			}

			// These two subscriptions are kept so the cancel handler can dispose them; the MIDI
			// subscription below ends by itself through TakeUntil when the view unloads.
			this._depressKeySubscription = this._messenger.Messages<DepressKeyMessage>().Subscribe(message => this.DepressKey(message.Key));
			this._releaseKeySubscription = this._messenger.Messages<ReleaseKeyMessage>().Subscribe(message => this.ReleaseKey(message.Key));

			// ObserveOnDispatcher moves MIDI handling onto the UI thread, where bound properties
			// are set and UpdateKeyFills reads application resources.
			var midiMessages = this._messenger.Messages<MidiInputMessage>().TakeUntil(this.Unloaded).ObserveOnDispatcher();
			midiMessages.Subscribe(this.HandleMidiInput);
		}

		private void Initialize(Guid? currentSongId) {
			if (this._audioPlayerService != null && this._audioPlayerService.Engine != null) {
				this.CurrentKey = _audioPlayerService.Engine.MainKey;
			}
			this._currentSongId = currentSongId;
			this.SelectedKey = CamelotKey.None;
			this.ModeOptions = new ModeOptionsCollection(this, this._settings);
			// Re-raises ModeOptions so bindings that read through it refresh when the selected
			// mode changes.
			this.ModeOptions.PropertyChanged += (sender, args) => this.RaisePropertyChanged(() => this.ModeOptions);
			this.UpdateKeyFills();
		}

		protected override void OnViewUnloaded() {
			base.OnViewUnloaded();
			if (this._audioPlayerService != null && this._audioPlayerService.Engine != null)
				this._audioPlayerService.Engine.PropertyChanged -= this.Engine_PropertyChanged;
		}

		private void Engine_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "SongId")
				this.CurrentSongId = (sender as AudioPlayerEngine).SongId;
		}

		public Guid? CurrentSongId {
			get {
				return this._currentSongId;
			}
			// Re-reads the engine's main key, repaints the detected keys and drops any pending
			// selection, so SaveEnabled is false until a key is chosen for the new song.
			set {
				this._currentSongId = value;
				if (this._audioPlayerService != null && this._audioPlayerService.Engine != null) {
					this.CurrentKey = this._audioPlayerService.Engine.MainKey;
					this.UpdateKeyFills();
				}
				this.SelectedKey = CamelotKey.None;
				this.RaisePropertyChanged(() => this.ShowLanravanDetectedKey);
				this.RaisePropertyChanged(() => this.SaveEnabled);
			}
		}

		public CamelotKey CurrentKey {
			get {
				return this._currentKey;
			}
			set {
				this._currentKey = value;
				this.RaisePropertyChanged(() => this.CurrentKey);
				this.RaisePropertyChanged(() => this.SaveEnabled);
			}
		}

		public CamelotKey SelectedKey {
			get {
				return this._selectedKey;
			}
			set {
				this._selectedKey = value;
				this.RaisePropertyChanged(() => this.SelectedKey);
				this.RaisePropertyChanged(() => this.SaveEnabled);
				this.RaisePropertyChanged(() => this.SaveButtonText);
			}
		}

		/// <summary>
		/// Kept in settings, so the volume carries over to later dialogs; each new note reads it
		/// when it starts playing.
		/// </summary>
		public double PianoVolume {
			get {
				return this._settings.DefaultPianoVolume;
			}
			set {
				this._settings.DefaultPianoVolume = value;
				this.RaisePropertyChanged(() => this.PianoVolume);
			}
		}

		public string PlayChord {
			get { return this._playChord; }
			set { this._playChord = value; this.RaisePropertyChanged(() => this.PlayChord); }
		}

		public Dictionary<string, Brush> KeyFills {
			get { return this._keyFills; }
			private set { this._keyFills = value; this.RaisePropertyChanged(() => this.KeyFills); }
		}

		public ModeOptionsCollection ModeOptions {
			get { return this._modeOptions; }
			private set { this._modeOptions = value; this.RaisePropertyChanged(() => this.ModeOptions); }
		}

		/// <summary>
		/// Both null and Guid.Empty mean there is no song.
		/// </summary>
		public bool ShowLanravanDetectedKey {
			get {
				return this._currentSongId != null && this._currentSongId != Guid.Empty;
			}
		}

		/// <summary>
		/// A pressed chord that yields the same key as CurrentKey leaves saving off, as does having
		/// no song or no selection.
		/// </summary>
		public bool SaveEnabled {
			get {
				return this._currentSongId != null && this._currentSongId != Guid.Empty && this._selectedKey != CamelotKey.None && this.SelectedKey != this.CurrentKey;
			}
		}

		public string SaveButtonText {
			get {
				// Shows the key that saving would write, falling back to the current key when
				// nothing savable is selected.
				return "CHANGE TO " + (this.SaveEnabled ? this.SelectedKey.ToString(Properties.Settings.Default.KeySummaryFormat, false) : this.CurrentKey.ToString(Properties.Settings.Default.KeySummaryFormat, false));
			}
		}

		public bool IsMidiWorking {
			get { return this._isMidiWorking; }
			set { this._isMidiWorking = value; this.RaisePropertyChanged(() => this.IsMidiWorking); }
		}

		public ICommand CancelCommand {
			get { return this.Commands.GetOrCreateCommand(() => this.CancelCommand, this.HandleCancelCommand); }
		}

		public ICommand SaveCommand {
			get { return this.Commands.GetOrCreateCommand(() => this.SaveCommand, this.HandleSaveCommand); }
		}

		public ICommand DepressKeyCommand {
			get { return this.Commands.GetOrCreateCommand(() => this.DepressKeyCommand, this.HandleDepressKeyCommand, (IDynamicCondition)null); }
		}

		public ICommand ReleaseKeyCommand {
			get { return this.Commands.GetOrCreateCommand(() => this.ReleaseKeyCommand, this.HandleReleaseKeyCommand, (IDynamicCondition)null); }
		}

		private void HandleMidiInput(MidiInputMessage msg) {
			if (!Properties.Settings.Default.EnableMidiControl) {
				return;
			}

			// Any MIDI message, mapped or not, marks MIDI as working.
			this.IsMidiWorking = true;

			// Each mapped pitch becomes the same "chromatic|chord root" string the view sends,
			// with sharps named as flats for the chord root; only octaves 3 to 5 are mapped.
			switch (msg.Pitch) {
				case Midi.Pitch.C3:
					this.HandleMidiMsg(msg, "C3|C");
					break;
				case Midi.Pitch.CSharp3:
					this.HandleMidiMsg(msg, "C#3|Db");
					break;
				case Midi.Pitch.D3:
					this.HandleMidiMsg(msg, "D3|D");
					break;
				case Midi.Pitch.DSharp3:
					this.HandleMidiMsg(msg, "D#3|Eb");
					break;
				case Midi.Pitch.E3:
					this.HandleMidiMsg(msg, "E3|E");
					break;
				case Midi.Pitch.F3:
					this.HandleMidiMsg(msg, "F3|F");
					break;
				case Midi.Pitch.FSharp3:
					this.HandleMidiMsg(msg, "F#3|Gb");
					break;
				case Midi.Pitch.G3:
					this.HandleMidiMsg(msg, "G3|G");
					break;
				case Midi.Pitch.GSharp3:
					this.HandleMidiMsg(msg, "G#3|Ab");
					break;
				case Midi.Pitch.A3:
					this.HandleMidiMsg(msg, "A3|A");
					break;
				case Midi.Pitch.ASharp3:
					this.HandleMidiMsg(msg, "A#3|Bb");
					break;
				case Midi.Pitch.B3:
					this.HandleMidiMsg(msg, "B3|B");
					break;
				case Midi.Pitch.C4:
					this.HandleMidiMsg(msg, "C4|C");
					break;
				case Midi.Pitch.CSharp4:
					this.HandleMidiMsg(msg, "C#4|Db");
					break;
				case Midi.Pitch.D4:
					this.HandleMidiMsg(msg, "D4|D");
					break;
				case Midi.Pitch.DSharp4:
					this.HandleMidiMsg(msg, "D#4|Eb");
					break;
				case Midi.Pitch.E4:
					this.HandleMidiMsg(msg, "E4|E");
					break;
				case Midi.Pitch.F4:
					this.HandleMidiMsg(msg, "F4|F");
					break;
				case Midi.Pitch.FSharp4:
					this.HandleMidiMsg(msg, "F#4|Gb");
					break;
				case Midi.Pitch.G4:
					this.HandleMidiMsg(msg, "G4|G");
					break;
				case Midi.Pitch.GSharp4:
					this.HandleMidiMsg(msg, "G#4|Ab");
					break;
				case Midi.Pitch.A4:
					this.HandleMidiMsg(msg, "A4|A");
					break;
				case Midi.Pitch.ASharp4:
					this.HandleMidiMsg(msg, "A#4|Bb");
					break;
				case Midi.Pitch.B4:
					this.HandleMidiMsg(msg, "B4|B");
					break;
				case Midi.Pitch.C5:
					this.HandleMidiMsg(msg, "C5|C");
					break;
				case Midi.Pitch.CSharp5:
					this.HandleMidiMsg(msg, "C#5|Db");
					break;
				case Midi.Pitch.D5:
					this.HandleMidiMsg(msg, "D5|D");
					break;
				case Midi.Pitch.DSharp5:
					this.HandleMidiMsg(msg, "D#5|Eb");
					break;
				case Midi.Pitch.E5:
					this.HandleMidiMsg(msg, "E5|E");
					break;
				case Midi.Pitch.F5:
					this.HandleMidiMsg(msg, "F5|F");
					break;
				case Midi.Pitch.FSharp5:
					this.HandleMidiMsg(msg, "F#5|Gb");
					break;
				case Midi.Pitch.G5:
					this.HandleMidiMsg(msg, "G5|G");
					break;
				case Midi.Pitch.GSharp5:
					this.HandleMidiMsg(msg, "G#5|Ab");
					break;
				case Midi.Pitch.A5:
					this.HandleMidiMsg(msg, "A5|A");
					break;
				case Midi.Pitch.ASharp5:
					this.HandleMidiMsg(msg, "A#5|Bb");
					break;
				case Midi.Pitch.B5:
					this.HandleMidiMsg(msg, "B5|B");
					break;
				// Pitches outside octaves 3 to 5 land here; the seventh such message in a row
				// (count above 6) raises the octave warning.
				default:
					if (++this._noneMsgCount > 6) {
						this.DisplayOctaveSettingWarning = true;
					}
					break;
			}
		}

		public bool DisplayOctaveSettingWarning {
			get { return this._displayOctaveSettingWarning; }
			set { this._displayOctaveSettingWarning = value; this.RaisePropertyChanged(() => this.DisplayOctaveSettingWarning); }
		}

		private void HandleMidiMsg(MidiInputMessage msg, string command) {
			// A mapped note shows the octave fits, so the unmapped count and the warning are
			// cleared.
			this._noneMsgCount = 0;
			this.DisplayOctaveSettingWarning = false;
			if (msg.IsNoteOn) {
				this.HandleDepressKeyCommand(command);
			} else {
				this.HandleReleaseKeyCommand(command);
			}
		}

		/// <summary>
		/// Null parameters are ignored; anything else is read through ToString as a
		/// "chromatic|chord" string.
		/// </summary>
		private void HandleDepressKeyCommand(object param) {
			if (param == null) {
				return;
			}

			this.DepressKey(param.ToString());
		}

		private void HandleReleaseKeyCommand(object param) {
			if (param == null) {
				return;
			}

			this.ReleaseKey(param.ToString());
		}

		private void HandleCancelCommand() {
			// Disposes the messenger subscriptions before closing, so the dialog stops reacting to
			// key messages.
			if (this._depressKeySubscription != null) this._depressKeySubscription.Dispose();
			if (this._releaseKeySubscription != null) this._releaseKeySubscription.Dispose();
			this.Close(false);
		}

		private void HandleSaveCommand() {
			if (!this.CurrentSongId.HasValue) {
				return;
			}
			// The collection manager gets ChangeOnSong and ChangeOnSongStructure as callbacks;
			// false means the song is no longer in the collection.
			var ok = this._collectionManager.UpdateSong(this.CurrentSongId.Value, this.ChangeOnSong, this.ChangeOnSongStructure);
			if (!ok) {
				_dialogService.ShowInformation("The changes were not saved because the song has been removed from your collection.", null);
				return;
			}
			// The song is reloaded after the update so the tags below hold the stored values.
			var dbSong = this.LoadSong(this.CurrentSongId);

			var keyAndTempo = new KeyAndTempoInfo {
				Tempo = dbSong.Tempo,
				InitialKey = dbSong.MainKey,
				SecondKey = dbSong.SecondKey,
				Energy = dbSong.OverallEnergy
			};

			var audioTags = new AudioFileTags {
				Artist = dbSong.ArtistName,
				Title = dbSong.SongName,
				Comments = dbSong.Comment,
				Genre = dbSong.Genre,
				Album = dbSong.Album,
				Grouping = dbSong.Grouping,
				Year = dbSong.Year
			};
			// The tag write and the retag announcement run inside the file-update manager's call
			// for this file; only an Error status is shown to the user.
			var result = this._updateManager.DoFileUpdate(() => {
				// tag the song
				this._tagManager.WriteTags(dbSong.File, audioTags, keyAndTempo);
				this._messenger.Publish(new SongRetaggedMessage { FileName = dbSong.File });
			}, dbSong.File, true);
			if (result.Status == FileUpdateStatus.Error) {
				this._dialogService.ShowErrorMessage(result.Error.Message);
			}
		}

		/// <summary>
		/// ckey must look like "C#4|Db"; the part before the bar must be a key of _keyStates or the
		/// lookup throws, and strings without exactly one bar are ignored.
		/// </summary>
		public void DepressKey(string ckey) {
			if (string.IsNullOrEmpty(ckey)) {
				return;
			}
			var splitkeys = ckey.Split('|');
			if (splitkeys.Count() != 2) {
				return;
			}
			var chromatic = splitkeys[0];
			var chordString = splitkeys[1];
			// A key already held is ignored, so repeated presses or note-ons don't replay the
			// sound or move the selection.
			if (this._keyStates[chromatic]) {
				return;
			}
			// mode becomes the resource key for the sound file: the chromatic name in Single mode,
			// or PianoKeys.Minor/Major of it in chord modes.
			var mode = chromatic;
			if (this.ModeOptions.SelectedMode == ModeOptionsCollection.Minor) {
				mode = PianoKeys.Minor(chromatic);
				chordString += "m";
			}
			else if (this.ModeOptions.SelectedMode == ModeOptionsCollection.Major) {
				mode = PianoKeys.Major(chromatic);
			} else {
				chordString += "m";
			}
			this.SelectedKey = CamelotKey.ToCamelot(chordString);
			var file = Application.Current.TryFindResource(mode) as string;
			this._keyStates[chromatic] = true;
			// Chord modes also mark notes by position in PianoKeys.Chromatic: minor adds i+3 and
			// i+7, major adds i+4 and i+7. For example, a major chord on index 0 marks 0, 4 and 7.
			// Notes past the end are left out, and when i is within 3 of the end neither extra
			// note is marked.
			if (this.ModeOptions.SelectedMode != ModeOptionsCollection.Single) {
				var i = PianoKeys.Chromatic.IndexOf(chromatic);
				if (i < PianoKeys.Chromatic.Length - 3) {
					if (this.ModeOptions.SelectedMode == ModeOptionsCollection.Minor) {
						this._keyStates[PianoKeys.Chromatic[i + 3]] = true;
					}
					else {
						if (i < PianoKeys.Chromatic.Length - 4) {
							this._keyStates[PianoKeys.Chromatic[i + 4]] = true;
						}
					}

					if (i < PianoKeys.Chromatic.Length - 7) {
						this._keyStates[PianoKeys.Chromatic[i + 7]] = true;
					}
				}
			}
			this.UpdateKeyFills();
			// Each press plays on its own STA thread. The thread polls every 100 ms until playback
			// reaches the end and then disposes its player. Any failure to open or play is
			// swallowed, and the display update above still stands.
			var thread = new Thread(() => {
				try {
					// Play the sound
					var ap = new AudioPlayer();
					ap.EnableGraphEventHandling = false;
					ap.Open(new Uri(PianoKeyViewModel.CreateAbsolutePathTo(file)));
					ap.Volume = this.PianoVolume;
					ap.Play();
					while (ap.Position < ap.Duration) {
						Thread.Sleep(100);
					}
					ap.Dispose();
				}
				catch {
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		/// <summary>
		/// Sound files are resolved relative to the folder of the executing assembly.
		/// </summary>
		private static string CreateAbsolutePathTo(string mediaFile) {
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), mediaFile);
		}

		/// <summary>
		/// In Single mode only the released note is cleared; in chord modes every held key is
		/// cleared, so releasing any one key ends the whole chord and any other held notes.
		/// </summary>
		public void ReleaseKey(string key) {
			if (this.ModeOptions.SelectedMode == "Single Note") {
				var chromatic = key.Split('|')[0];
				this._keyStates[chromatic] = false;
				this.UpdateKeyFills();
			} else {
				foreach (var chromatic in PianoKeys.Chromatic) {
					if (this._keyStates[chromatic]) {
						this._keyStates[chromatic] = false;
					}
				}
				this.UpdateKeyFills();
			}
		}

		/// <summary>
		/// songId must have a value; the save handler checks HasValue first.
		/// </summary>
		private Song LoadSong(Guid? songId) {
			return _collectionManager.GetSong(songId.Value, false);
		}

		/// <summary>
		/// Builds a new brush map and assigns it whole, so KeyFills raises one change notification
		/// per update.
		/// </summary>
		private void UpdateKeyFills() {
			var naturalBrush = Application.Current.Resources["PianoNaturalFill"] as Brush;
			var accidentalBrush = Application.Current.Resources["PianoAccidentalFill"] as Brush;
			var pressedBrush = Application.Current.Resources["PianoPressedFill"] as Brush;
			var detectedKeyBrush = Application.Current.Resources["PianoDetectedFill"] as Brush;

			var newKeyFills = new Dictionary<string, Brush>();

			var currentKey = "";
			if (this.CurrentKey != null) {
				// Drops "m" so a minor key matches by its root, e.g. a short name "Am" becomes
				// "A".
				currentKey = this.CurrentKey.ToString(KeyFormat.ShortName, true).Replace("m", "");
			}

			Action<IEnumerable<string>, Brush> updateKeys = (keys, normalBrush) => {
				foreach (var key in keys) {
					// Strips the octave digit, so "A3", "A4" and "A5" all match a current key "A";
					// the pressed colour wins over the detected colour.
					if (key.Remove(key.Length-1) == currentKey) {
						newKeyFills[key] = this._keyStates[key] ? pressedBrush : detectedKeyBrush;
					}
					else {
						newKeyFills[key] = this._keyStates[key] ? pressedBrush : normalBrush;
					}
				}
			};

			updateKeys(NaturalKeys, naturalBrush);
			updateKeys(AccidentalKeys, accidentalBrush);

			this.KeyFills = newKeyFills;
		}

		/// <summary>
		/// Disposes the player created in the constructor.
		/// </summary>
		public void Dispose() {
			if (_audioPlayer != null)
				_audioPlayer.Dispose();
		}

        /// <summary>
        /// Segments that carried the old main key are moved to the selected key before MainKey is
        /// overwritten, because the filter compares against the old MainKey. The chosen key gets
        /// confidence 1 and any second key is cleared.
        /// </summary>
        private void ChangeOnSong(Song song) {
            if (SelectedKey != CamelotKey.None) {
                if (song.MainKey != SelectedKey) {
                    if(song.Segments != null) {
                        foreach (var s in song.Segments.Where(s => s.KeyResult == song.MainKey)){
                            s.KeyResult = SelectedKey;
                        }
                    }
                    song.MainKey = SelectedKey;
                    song.MainKeyConfidence = 1;
                    if (song.SecondKey != CamelotKey.None) {
                        song.SecondKey = CamelotKey.None;
                        song.SecondKeyConfidence = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Same remap for the structure's key segments; it compares against song.MainKey, so
        /// segments move only while that still holds the old key.
        /// </summary>
        private void ChangeOnSongStructure(Song song, SongStructure structure) {
            if (SelectedKey != CamelotKey.None) {
                if (song.MainKey != SelectedKey) {
                    if (structure != null) {
                        foreach (var s in structure.KeySegments.Where(s => s.KeyResult == song.MainKey)) {
                            s.KeyResult = SelectedKey;
                        }
                    }
                }
            }
        }

    }
}
