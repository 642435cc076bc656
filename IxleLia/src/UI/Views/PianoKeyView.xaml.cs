using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autofac;
using IxleLia.Framework;
using IxleLia.Infrastructure;
using IxleLia.Messages;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for PianoKeyView.xaml
    /// </summary>
    public partial class PianoKeyView : UserControl
    {
        /// <summary>
        /// Resolved from the container in the constructor and used for both subscribing and
        /// publishing.
        /// </summary>
        private Messenger _messenger;
        /// <summary>
        /// Keys currently held; lets key-down ignore auto-repeat so a held key sounds once until it
        /// is released.
        /// </summary>
        private readonly HashSet<Key> _pressedKeys = new HashSet<Key>();

        /// <summary>
        /// Computer keys laid out as piano keys: the bottom letter row with the home row for
        /// sharps, then the top letter row with the digit row for sharps. A key missing from this
        /// map is neither played nor tracked.
        /// </summary>
        static readonly Dictionary<Key, string> KeyMap = new Dictionary<Key, string>
        {
            {Key.Z, Audio.PianoKeys.C3},
            {Key.S, Audio.PianoKeys.CSharp3},
            {Key.X, Audio.PianoKeys.D3},
            {Key.D, Audio.PianoKeys.DSharp3},
            {Key.C, Audio.PianoKeys.E3},
            {Key.V, Audio.PianoKeys.F3},
            {Key.G, Audio.PianoKeys.FSharp3},
            {Key.B, Audio.PianoKeys.G3},
            {Key.H, Audio.PianoKeys.GSharp3},
            {Key.N, Audio.PianoKeys.A3},
            {Key.J, Audio.PianoKeys.ASharp3},
            {Key.M, Audio.PianoKeys.B3},
            
            {Key.Q, Audio.PianoKeys.C4},
            {Key.D2, Audio.PianoKeys.CSharp4},
            {Key.W, Audio.PianoKeys.D4},
            {Key.D3, Audio.PianoKeys.DSharp4},
            {Key.E, Audio.PianoKeys.E4},
            {Key.R, Audio.PianoKeys.F4},
            {Key.D5, Audio.PianoKeys.FSharp4},
            {Key.T, Audio.PianoKeys.G4},
            {Key.D6, Audio.PianoKeys.GSharp4},
            {Key.Y, Audio.PianoKeys.A4},
            {Key.D7, Audio.PianoKeys.ASharp4},
            {Key.U, Audio.PianoKeys.B4},
            
            {Key.I, Audio.PianoKeys.C5},
            {Key.D9, Audio.PianoKeys.CSharp5},
            {Key.O, Audio.PianoKeys.D5},
            {Key.D0, Audio.PianoKeys.DSharp5},
            {Key.P, Audio.PianoKeys.E5},
        };

        /// <summary>
        /// Sharps as the piano keys and the MIDI mapping name their chord roots.
        /// </summary>
        static readonly Dictionary<string, string> FlatNames = new Dictionary<string, string>
        {
            {"C#", "Db"}, {"D#", "Eb"}, {"F#", "Gb"}, {"G#", "Ab"}, {"A#", "Bb"},
        };

        /// <summary>
        /// The view model takes a key as "chromatic|chord root", e.g. "C#3|Db", as the piano keys
        /// send it.
        /// </summary>
        static string ToCompositeKey(string chromatic)
        {
            var note = chromatic.Substring(0, chromatic.Length - 1);
            string flat;
            return chromatic + "|" + (FlatNames.TryGetValue(note, out flat) ? flat : note);
        }

        public PianoKeyView()
        {
            InitializeComponent();
            _messenger = ContainerProvider.Container.Resolve<Messenger>();
            // Lets other parts of the app return keyboard focus here so the piano keeps receiving
            // keys.
            _messenger.Messages<FocusPianoRequestedMessage>().Subscribe(msg =>
            {
                this.Focus();
            });
            // Preview events run before focused children handle the key, so notes still play while
            // a child has focus.
            this.PreviewKeyDown += PianoKeyView_KeyDown;
            this.PreviewKeyUp += PianoKeyView_KeyUp;
            // Takes focus on load so typing plays notes straight away.
            this.Loaded += HandleOnLoaded;
        }

        private void HandleOnLoaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        private void PianoKeyView_KeyDown(object sender, KeyEventArgs e)
        {
            if (KeyMap.ContainsKey(e.Key))
            {
                // Read before Add: a repeat key-down of a held key finds it already present and
                // does nothing.
                var shouldProceed = !_pressedKeys.Contains(e.Key);
                _pressedKeys.Add(e.Key);
                if (shouldProceed)
                {
                    var viewModel = DataContext as PianoKeyViewModel;
                    if (viewModel != null)
                    {
                        var keySound = KeyMap[e.Key];
                        viewModel.DepressKey(ToCompositeKey(keySound));
                    }
                }
            }

            // Playback toggling and song stepping apply only when no view or the Browse view is
            // current.
            if (App.CurrentView == KnownView.None || App.CurrentView == KnownView.Browse)
            {
                if (e.Key == Key.Space)
                {
                    var mainWindow = Application.Current.MainWindow as MainWindow;
                    if (mainWindow != null)
                    {
                        // Only act when a TextBox isn't focused.
                        if (!(FocusManager.GetFocusedElement(mainWindow) is TextBox))
                        {
                            // Clearing focus first means the toggle does not also reach a focused
                            // button; focus is then taken back.
                            Keyboard.ClearFocus();
                            _messenger.Publish(new TogglePlayMessage{FocusAudioPlayer = false});
                            this.Focus();
                        }
                        // Space is marked handled even when a TextBox has focus.
                        e.Handled = true;
                    }
                }

                // Arrow up & down
                if (e.Key == Key.Up)
                {
                    _messenger.Publish(new LoadPreviousSongInPianoMessage());
                }

                if (e.Key == Key.Down)
                {
                    _messenger.Publish(new LoadNextSongInPianoMessage());
                }
            }
        }

        private void PianoKeyView_KeyUp(object sender, KeyEventArgs e)
        {
            if (KeyMap.ContainsKey(e.Key))
            {
                // Removing the key lets the next press sound again; a release seen without a
                // matching press still calls ReleaseKey.
                _pressedKeys.Remove(e.Key);
                var viewModel = DataContext as PianoKeyViewModel;
                if (viewModel != null)
                {
                    var keySound = KeyMap[e.Key];
                    viewModel.ReleaseKey(ToCompositeKey(keySound));
                }
            }
        }
    }
}
