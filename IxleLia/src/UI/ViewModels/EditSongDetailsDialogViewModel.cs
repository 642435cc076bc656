using IxleLia.Audio;
using IxleLia.Audio.Tagging;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Linq.Expressions;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// View model for the edit-song dialog; it copies one song into Proposed* fields, compares them
    /// against the loaded song to detect unsaved changes, and writes them back to both the
    /// collection and the file's tags.
    /// </summary>
    public class EditSongDetailsDialogViewModel : DialogViewModel
    {
        #region Fields -------------------------------------------------------

        private readonly ICollectionManager _collectionManager;
        private readonly IAudioFileTagManager _tagManager;
        private readonly IFileUpdateManager _updateManager;
        private readonly IDialogService _dialogService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly Messenger _messenger;

        private Song _loadedSong;
        private string _proposedName;
        private string _proposedArtistName;
        private string _proposedGenre;
        private string _proposedAlbum;
        private string _proposedGrouping;
        private int? _proposedYear;
        private double? _proposedTempo;
        private string _proposedComment;
        private CamelotKey _proposedMainKey;
        private CamelotKey _proposedSecondKey;
        private Guid? _songId;
        private string _filePath;
        /// <summary>
        /// Walks the search result IDs so next/previous can move between songs without reopening
        /// the dialog.
        /// </summary>
        private readonly ListCursor<Guid> _searchResultsCursor;
        private int _proposedEnergy;
        private double _minTempo;
        private double _maxTempo;

        #endregion

        #region Construction -------------------------------------------------

        public EditSongDetailsDialogViewModel(
            Guid songId,
            IList<Guid> searchResultsSongIds,
            ICollectionManager collectionManager,
            IAudioFileTagManager tagManager,
            IFileUpdateManager updateManager,
            IDialogService dialogService,
            ISettingsProvider settingsProvider,
            Messenger messenger)
        {
            _collectionManager = collectionManager;
            _tagManager = tagManager;
            _updateManager = updateManager;
            _dialogService = dialogService;
            _settingsProvider = settingsProvider;
            _messenger = messenger;

            // Only records the ID; the song itself is loaded in OnViewLoaded, so the Proposed*
            // fields stay empty until the view appears.
            SongId = songId;

            // prime the search results cursor
            _searchResultsCursor = new ListCursor<Guid>(searchResultsSongIds) { Current = songId };

            // whenever the Tempo settings change, we must update the UI to respect them
            this.ConnectPropertyNotifications(_settingsProvider, s => s.TempoPrecision, () => TempoFormat);
        }

        #endregion

        #region Properties ---------------------------------------------------

        public KeyFormat KeyFormat => _settingsProvider.KeySummaryFormat;
        public string ProposedArtistName
        {
            get { return _proposedArtistName; }
            set
            {
                _proposedArtistName = value;
                RaisePropertyChanged(() => ProposedArtistName);
            }
        }

        public string ProposedName
        {
            get { return _proposedName; }
            set
            {
                _proposedName = value;
                RaisePropertyChanged(() => ProposedName);
            }
        }

        public string ProposedComment
        {
            get { return _proposedComment; }
            set
            {
                _proposedComment = value;
                RaisePropertyChanged(() => ProposedComment);
            }
        }

        public string ProposedGenre
        {
            get { return _proposedGenre; }
            set
            {
                _proposedGenre = value;
                RaisePropertyChanged(() => ProposedGenre);
            }
        }

        public string ProposedAlbum
        {
            get { return _proposedAlbum; }
            set
            {
                _proposedAlbum = value;
                RaisePropertyChanged(() => ProposedAlbum);
            }
        }

        public string ProposedGrouping
        {
            get { return _proposedGrouping; }
            set
            {
                _proposedGrouping = value;
                RaisePropertyChanged(() => ProposedGrouping);
            }
        }

        public int? ProposedYear
        {
            get { return _proposedYear; }
            set
            {
                _proposedYear = value;
                RaisePropertyChanged(() => ProposedYear);
            }
        }

        public double? ProposedTempo
        {
            get { return _proposedTempo; }
            set
            {
                _proposedTempo = value;
                RaisePropertyChanged(() => ProposedTempo);
            }
        }

        public int ProposedEnergy
        {
            get { return _proposedEnergy; }
            set
            {
                _proposedEnergy = value;
                RaisePropertyChanged(() => ProposedEnergy);
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            private set
            {
                _filePath = value;
                RaisePropertyChanged(() => FilePath);
                RaisePropertyChanged(() => FileName);
                RaisePropertyChanged(() => FileExists);
                RaisePropertyChanged(() => FileFullPath);
            }
        }

        public bool FileExists => File.Exists(_filePath);
        public string FileName => Path.GetFileName(_filePath);
        /// <summary>
        /// Path.GetFullPath throws on an empty path, and the path is set to empty when no song is
        /// loaded, so binding this with no song can fail.
        /// </summary>
        public string FileFullPath => Path.GetFullPath(_filePath);

        /// <summary>
        /// CamelotKey.None goes first so the user can clear a key, and it is also the value shown
        /// when no song is loaded.
        /// </summary>
        public IEnumerable<CamelotKey> AllKeys => new[] { CamelotKey.None }.Concat(CamelotKey.AllKeys);

        public CamelotKey ProposedMainKey
        {
            get { return _proposedMainKey; }
            set
            {
                _proposedMainKey = value;
                RaisePropertyChanged(() => ProposedMainKey);
            }
        }

        public CamelotKey ProposedSecondKey
        {
            get { return _proposedSecondKey; }
            set
            {
                _proposedSecondKey = value;
                RaisePropertyChanged(() => ProposedSecondKey);
            }
        }

        /// <summary>
        /// Return the format used for tempos.
        /// </summary>
        public string TempoFormat
        {
            get
            {
                var precision = _settingsProvider.TempoPrecision;
                // we use the zero to format Tempo, so NEVER show a value without a leading zero
                var format = "0" + (precision > 0 ? "." + new string('#', precision) : string.Empty);

                return format + " BPM";
            }
        }

        public double MinTempo
        {
            get => _minTempo;
            set
            {
                _minTempo = value;
                RaisePropertyChanged(nameof(MinTempo));
            }
        }

        public double MaxTempo
        {
            get => _maxTempo;
            set
            {
                _maxTempo = value;
                RaisePropertyChanged(nameof(MaxTempo));
            }
        }
        #endregion

        #region Properties-Read only -----------------------------------------

        private Guid? SongId
        {
            get { return _songId; }
            set
            {
                _songId = value;
                RaisePropertyChanged(() => SongId);
                RaisePropertyChanged(() => HasSongLoaded);
            }
        }

        public bool HasSongLoaded => _songId.HasValue;

        /// <summary>
        /// A song that failed to load counts as changed, because the equality check requires
        /// _loadedSong to be non-null.
        /// </summary>
        private bool HasUnsavedChanges => IsEqualToLoadedSong == false;

        private bool IsEqualToLoadedSong
        {
            get
            {
                // Tempo counts as equal within 0.001, so values that differ only by floating-point
                // noise are not reported as unsaved edits.
                if (_loadedSong != null &&
                   string.Equals(FilePath, _loadedSong.File, StringComparison.Ordinal) &&
                   string.Equals(ProposedName, _loadedSong.SongName, StringComparison.Ordinal) &&
                   string.Equals(ProposedArtistName, _loadedSong.ArtistName, StringComparison.Ordinal) &&
                   string.Equals(ProposedComment, _loadedSong.Comment, StringComparison.Ordinal) &&
                   ProposedTempo.HasValue == _loadedSong.Tempo.HasValue &&
                   (!ProposedTempo.HasValue || Math.Abs(ProposedTempo.Value - _loadedSong.Tempo.Value) < 0.0010) &&
                   string.Equals(ProposedGenre, _loadedSong.Genre, StringComparison.Ordinal) &&
                   string.Equals(ProposedAlbum, _loadedSong.Album, StringComparison.Ordinal) &&
                   string.Equals(ProposedGrouping, _loadedSong.Grouping, StringComparison.Ordinal) &&
                   ProposedYear.HasValue == _loadedSong.Year.HasValue &&
                   (!ProposedYear.HasValue || ProposedYear.Value == _loadedSong.Year.Value) &&
                   ReferenceEquals(ProposedMainKey, _loadedSong.MainKey) &&
                   (ProposedMainKey == null || ProposedMainKey.Equals(_loadedSong.MainKey)) &&
                   ReferenceEquals(ProposedSecondKey, _loadedSong.SecondKey) &&
                   (ProposedSecondKey == null || ProposedSecondKey.Equals(_loadedSong.SecondKey)) &&
                   ProposedEnergy == _loadedSong.OverallEnergy.GetValueOrDefault())
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region Commands -----------------------------------------------------

        public ICommand CancelCommand
        {
            get { return Commands.GetOrCreateCommand(() => CancelCommand, HandleCancelCommand); }
        }

        public ICommand SaveCommand
        {
            get
            {
                // Save is enabled only while a song ID is present, and it re-evaluates when SongId
                // raises PropertyChanged.
                return Commands.GetOrCreateCommand(() => SaveCommand, HandleSaveCommand,
                    EventDrivenDynamicCondition.CreateForPropertyChanged(this, () => SongId.HasValue));
            }
        }

        public ICommand MoveNextCommand
        {
            get { return Commands.GetOrCreateCommand(() => MoveNextCommand, HandleMoveNextCommand); }
        }

        public ICommand MovePreviousCommand
        {
            get { return Commands.GetOrCreateCommand(() => MovePreviousCommand, HandleMovePreviousCommand); }
        }

        public ICommand ShowFileInFolderCommand
        {
            get { return Commands.GetOrCreateCommand(() => ShowFileInFolderCommand, HandleShowFileInFolderCommand); }
        }

        public ICommand BrowseForFileCommand
        {
            get { return Commands.GetOrCreateCommand(() => BrowseForFileCommand, HandleBrowseForFileCommand); }
        }

        private void HandleBrowseForFileCommand() => _dialogService.ShowChooseFilesDialog(CommonConstants.AudioFileExtensionsFilterSpecification, false)
            .WhenHasValue(newPaths => FilePath = newPaths[0]);

        private void HandleShowFileInFolderCommand()
        {
            ShellHelpers.ShowFileInFolder(_filePath);
        }

        private void HandleMovePreviousCommand()
        {
            // The check runs before the cursor moves, so cancelling the prompt leaves both the
            // cursor and the edits unchanged.
            if (!AllowChangeOfSong())
                return;

            _searchResultsCursor.MovePrevious();
            PopulateSongDetails(_searchResultsCursor.Current);
        }

        private bool AllowChangeOfSong()
        {
            if (!HasUnsavedChanges)
                return true; // nothing to worry about

            // A null answer means cancel and keeps the user on this song; false discards the edits
            // and moves on; true saves first.
            var result = _dialogService.ShowConfirm("Do you want to save the changes you made to the current song?");
            if (result == null) // user wants to remain editing this song
                return false;

            if (result == true) // save song changes before editing a different song
                SaveSongDetails();

            return true;
        }

        private void HandleMoveNextCommand()
        {
            if (!AllowChangeOfSong())
                return;

            _searchResultsCursor.MoveNext();
            PopulateSongDetails(_searchResultsCursor.Current);
        }

        protected override void OnViewLoaded()
        {
            PopulateSongDetails(SongId);
            // The tempo limits are read only here, so changing the restriction settings while the
            // dialog is open has no effect until it is reopened.
            UpdateSettingsValues();

            base.OnViewLoaded();
        }

        private void UpdateSettingsValues()
        {
            if (_settingsProvider.RestrictTempo)
            {
                MinTempo = _settingsProvider.RestrictTempoLow;
                MaxTempo = _settingsProvider.RestrictTempoHigh;
            }
            else
            {
                // With no restriction, tempo is still limited to 1–1000 when saving.
                MinTempo = 1;
                MaxTempo = 1000;
            }
        }

        private void PopulateSongDetails(Guid? songId)
        {
            // _loadedSong is set first, so the unsaved-changes check compares against this song,
            // or against null when loading fails.
            var song = _loadedSong = songId.HasValue ? LoadSong(songId) : null;
            if (song != null)
            {
                SongId = song.ID;
                FilePath = song.File;
                ProposedName = song.SongName;
                ProposedArtistName = song.ArtistName;
                ProposedComment = song.Comment;
                ProposedTempo = song.Tempo;
                ProposedGenre = song.Genre;
                ProposedAlbum = song.Album;
                ProposedGrouping = song.Grouping;
                ProposedYear = song.Year;
                ProposedMainKey = song.MainKey;
                ProposedSecondKey = song.SecondKey;
                ProposedEnergy = song.OverallEnergy.GetValueOrDefault();
            }
            else
            {
                SongId = null;
                FilePath = string.Empty;
                ProposedName = string.Empty;
                ProposedArtistName = string.Empty;
                ProposedComment = string.Empty;
                ProposedGenre = string.Empty;
                ProposedAlbum = string.Empty;
                ProposedGrouping = string.Empty;
                // An empty song gets tempo 0 rather than null; HasSongLoaded is false in that
                // case, so the value is never saved.
                ProposedTempo = 0.0;
                ProposedMainKey = CamelotKey.None;
                ProposedSecondKey = CamelotKey.None;
                ProposedEnergy = 0;
                ProposedYear = null;
            }
        }

        private void HandleCancelCommand()
        {
            Close(false);
        }

        private void HandleSaveCommand()
        {
            SaveSongDetails();
            Close(true);
        }

        /// <summary>
        /// The false argument is passed through as it stands; its meaning is defined by
        /// ICollectionManager.
        /// </summary>
        private Song LoadSong(Guid? songId) => songId.HasValue ? _collectionManager.GetSong(songId.Value, false) : null;

        private void SaveSongDetails()
        {
            if (SongId.HasValue == false)
                return;

            // Clamping before the update means the collection and the file tags both get the
            // clamped tempo, and the UI shows it too.
            EnsureTempoIsWithinAllowedRange();

            if (!_collectionManager.UpdateSong(SongId.Value, song =>
            {
                song.File = FilePath;
                song.SongName = ProposedName;
                song.ArtistName = ProposedArtistName;
                song.Comment = ProposedComment;
                song.Tempo = ProposedTempo;
                song.Genre = ProposedGenre;
                song.Album = ProposedAlbum;
                song.Grouping = ProposedGrouping;
                song.Year = ProposedYear;
                // Confidence becomes 1.0 only when the key actually changes, so an untouched
                // detected key keeps its original confidence.
                if (song.MainKey != ProposedMainKey)
                {
                    song.MainKey = ProposedMainKey;
                    song.MainKeyConfidence = 1.0;
                }
                if (song.SecondKey != ProposedSecondKey)
                {
                    song.SecondKey = ProposedSecondKey;
                    song.SecondKeyConfidence = 1.0;
                }
                // Energy 0 or below is stored as "no energy" rather than as the number.
                song.OverallEnergy = ProposedEnergy <= 0 ? (int?)null : ProposedEnergy;
            }))
            {
                _dialogService.ShowInformation("The changes were not saved because the song has been removed from your collection.");
                return;
            }

            var keyAndTempo = new KeyAndTempoInfo
            {
                Tempo = ProposedTempo,
                InitialKey = ProposedMainKey,
                SecondKey = ProposedSecondKey,
                Energy = ProposedEnergy
            };
            var audioTags = new AudioFileTags
            {
                Artist = ProposedArtistName,
                Title = ProposedName,
                Comments = ProposedComment,
                Genre = ProposedGenre,
                Album = ProposedAlbum,
                Grouping = ProposedGrouping,
                Year = ProposedYear,
            };
            // The tag write and the retag message both run inside DoFileUpdate; only an Error
            // status is reported to the user.
            var result = _updateManager.DoFileUpdate(() =>
            {
                _tagManager.WriteTags(FilePath, audioTags, keyAndTempo);
                _messenger.Publish<SongRetaggedMessage>(new SongRetaggedMessage { FileName = FilePath });
            }, FilePath, true);

            if (result.Status == FileUpdateStatus.Error)
            {
                _dialogService.ShowErrorMessage(result.Error.Message);
            }
        }

        private void EnsureTempoIsWithinAllowedRange()
        {
            if (ProposedTempo > MaxTempo)
                ProposedTempo = MaxTempo;
            if (ProposedTempo < MinTempo)
                ProposedTempo = MinTempo;
        }

        #endregion
    }
}
