/*
 * Holds the piano's play mode: the three mode names, the list offered to the view, and the
 * selected mode. The selected mode is read from and written to settings, so it persists between
 * dialogs. The string indexer lets the view bind one boolean per mode, and PropertyChanged tells
 * the owning view model to refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IxleLia.Services;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Audio;
using System.Windows;

namespace IxleLia.UI.ViewModels {
    public class ModeOptionsCollection : INotifyPropertyChanged {

        /// <summary>
        /// PianoKeyViewModel compares SelectedMode against these strings, and ReleaseKey against
        /// the literal "Single Note", so that text must stay equal to Single.
        /// </summary>
        public static readonly string Single = "Single Note";
        public static readonly string Major = "Major Chord";
        public static readonly string Minor = "Minor Chord";

        ISettingsProvider _settings;
        IList<string> _availableModes;

        public ModeOptionsCollection(PianoKeyViewModel parent, ISettingsProvider settings) {
            this._settings = settings;
            this._availableModes = new List<string>() { Single, Minor, Major };
        }

        public IList<string> AvailableModes {
            get { return this._availableModes; }
            set {
                this._availableModes = value;
                this.OnPropertyChanged("AvailableModes");
            }
        }

        public string SelectedMode {
            get { return this._settings.DefaultPianoMode; }
            set {
                this._settings.DefaultPianoMode = value;
                this.OnPropertyChanged("SelectedMode");
            }
        }

        public bool this[string mode] {
            get {
                return mode == this.SelectedMode;
            }
            // The assigned value is not read: setting any mode's entry, true or false, selects
            // that mode.
            set {
                this.SelectedMode = mode;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName) {
            var handler = this.PropertyChanged;
            if (handler != null) {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
