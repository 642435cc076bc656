/*
 * Holds one track's editable tags. Tags are read lazily from the audio file through TagLib and a
 * tag manipulator, and edits are compared against a private Snapshot baseline to report per-field
 * and overall changes. SaveChanges writes only the fields that differ and then re-snapshots, while
 * UndoChanges copies the baseline back. Artwork follows its own path: the Picture getter tries a
 * pending replacement, then known absence, then the shared picture cache. On a miss it asks a
 * static lazy loader, and LoadArtworkWorkerThread reads the file and posts OnPictureLoaded to the
 * WPF dispatcher. Every file open on one instance goes through that instance's lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using IxleLia.Audio.Tagging;
using IxleLia.Data;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.INPC;
using IxleLia.Services;
using TagLib;
using File = TagLib.File;

namespace IxleLia.Features.TagEditing
{
    /// <summary>
    /// Equality and the hash code depend only on FileName, so two models for the same path are
    /// equal whatever their edits; changing FileName changes the hash code.
    /// </summary>
    public class EditableTrackTagsModel : DTOWrapper<TrackTagsDTO>, IEquatable<EditableTrackTagsModel>
    {
        #region Static Fields

        /// <summary>
        /// One loader shared by every instance; LoadArtwork hands it this model.
        /// </summary>
        private static readonly LazyArtworkLoadingService _lazyArtworkLoadingService = new LazyArtworkLoadingService();

        #endregion Static Fields

        #region Private Fields

        // Cached song instance.
        private Song _song;

        /// <summary>
        /// Baseline for change detection. LoadSongDetails creates it with only FileName and
        /// TagsLoaded false; LoadIfNeeded fills in the tags on first load, and SnapshotValues
        /// replaces it after a save.
        /// </summary>
        private Snapshot _snapshot;

        private readonly ISupportedFilesService _supportedFilesService;
        private readonly TagManipulatorFactory _tagManipulatorFactory;
        /// <summary>
        /// Shared cache; entries are keyed through GetCacheKeyFromFileName, so they are per path,
        /// not per instance.
        /// </summary>
        private readonly PictureCacheService _pictureCacheService;

        // Whether the track has a picture or not.
        private bool? _hasPicture;

        /// <summary>
        /// True while a pending picture edit differs from the file; changed only through the
        /// HasPictureChanged setter so HasChanges stays in step.
        /// </summary>
        private bool _hasPictureChanged;
        /// <summary>
        /// Per-instance lock around every TagLib File.Create in this class; it orders this model's
        /// reads and writes but does not coordinate with other instances.
        /// </summary>
        private object _fileLock = new object();
        /// <summary>
        /// Pending replacement picture; null together with HasPictureChanged true means the picture
        /// is to be removed.
        /// </summary>
        private IPicture _newPicture;
        /// <summary>
        /// Set by SnapshotValues after a saved picture change and cleared by LoadArtwork; while
        /// true, OnPictureLoaded discards its result, which may predate the save, and starts a new
        /// load.
        /// </summary>
        private bool _pictureReloadRequired;
        /// <summary>
        /// Cached so that the HasChanges notification fires only when the value flips.
        /// </summary>
        private bool _hasChanges;
        /// <summary>
        /// Reentrancy guard: while the file is being read, property getters and setters call
        /// LoadIfNeeded, which must return at once instead of reopening the file.
        /// </summary>
        private bool _isLoading;

        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// Order matters: LoadSongDetails sets FileName and creates the snapshot that
        /// OriginalFilename and LoadIfNeeded rely on, so it must run before LoadIfNeeded, which
        /// then reads the tags and fills the snapshot.
        /// </summary>
        public EditableTrackTagsModel(ISupportedFilesService supportedFilesService, TagManipulatorFactory tagManipulatorFactory, PictureCacheService pictureCacheService, Song song) : base(new TrackTagsDTO())
        {
            try
            {
                _supportedFilesService = supportedFilesService;
                _tagManipulatorFactory = tagManipulatorFactory;
                _pictureCacheService = pictureCacheService;

                this.SongId = song.ID;
                this.SetSongInfo(song);
                this.LoadSongDetails(song);

                this.LoadIfNeeded();
            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// Copies only the listed fields into a new Song, so later assignments to the passed
        /// object's fields do not show through SongInfo.
        /// </summary>
        public void SetSongInfo(Song song)
        {
            this._song = new Song()
            {
                ID = song.ID,
                File = song.File,
                ArtistName = song.ArtistName,
                Album = song.Album,
                SongName = song.SongName,
                Genre = song.Genre,
                Grouping = song.Grouping,
                Year = song.Year,
                MainKey = song.MainKey,
                OverallEnergy = song.OverallEnergy,
                Tempo = song.Tempo,
                Comment = song.Comment
            };
        }

        public Song SongInfo
        {
            get { return this._song; }
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Recomputed on every read from the current FileName, so editing the name can flip it.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return !_supportedFilesService.IsTagEditingSupported(this.FileName);
            }
        }

        public Guid SongId { get; private set; }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Hides the base SetValue for tag properties. LoadIfNeeded runs before the value is
        /// stored; otherwise a later first read would run ReadTags and overwrite the edit with the
        /// file's value. When base.SetValue returns false, no notifications are raised here.
        /// </summary>
        protected new bool SetValue<TValue>(TValue value, [CallerMemberName] string propertyName = null)
        {
            // For Artist this gives "HasArtistChanged"; for HasID3v1 it gives
            // "HasHasID3v1Changed", which is why that property has the doubled name.
            string hasChangedPropertyname = "Has" + propertyName + "Changed";
            // The property is read through its getter both before and after the store, so the
            // per-field notification compares values as the getter exposes them.
            var property = GetType().GetProperty(propertyName);

            var originalValue = property?.GetValue(this);

            LoadIfNeeded();

            if (!base.SetValue(value, propertyName))
            {
                return false;
            }

            var updatedValue = property?.GetValue(this);

            if (property != null && !Equals(originalValue, updatedValue))
            {
                OnPropertyChanged(hasChangedPropertyname);
            }

            // Called after every successful store, so HasChanges reflects the new value even when
            // the per-field flag did not move.
            UpdateHasChanges();

            return true;
        }

        /// <summary>
        /// Any tag read loads the file's tags first if they are not loaded yet.
        /// </summary>
        protected new TValue GetValue<TValue>([CallerMemberName] string propertyName = null)
        {
            LoadIfNeeded();
            return base.GetValue<TValue>(propertyName);
        }

        #endregion Protected Methods

        #region Public Properties

        /// <summary>
        /// Goes straight to the base accessors, so reading the name never opens the file, and
        /// setting it raises no HasFileNameChanged and does not recompute HasChanges.
        /// </summary>
        public string FileName
        {
            get { return base.GetValue<string>(); }
            set { base.SetValue(value); }
        }

        /// <summary>
        /// Uses the base accessors so that LoadIfNeeded can test and set it without recursing into
        /// itself.
        /// </summary>
        public bool TagsLoaded
        {
            get { return base.GetValue<bool>(); }
            set { base.SetValue(value); }
        }

        /// <summary>
        /// Tag properties go through the overridden accessors: a read may load tags, and a write
        /// raises the matching Has…Changed notification and recomputes HasChanges.
        /// </summary>
        public string Artist
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Album
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Title
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Genre
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Grouping
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public int? Year
        {
            get { return GetValue<int?>(); }
            set { SetValue(value); }
        }

        public string Key
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public int? Energy
        {
            get { return GetValue<int?>(); }
            set { SetValue(value); }
        }

        public int? Tempo
        {
            get { return GetValue<int?>(); }
            set { SetValue(value); }
        }

        public string Comments
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Comments2
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// When this is cleared and saved, WriteTags strips an existing ID3v1 tag; nothing in this
        /// class adds one when it is set.
        /// </summary>
        public bool HasID3v1
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool HasID3v2
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool HasSerato
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Tri-state: null means not yet known, true means the file has a picture, and false means
        /// it has none, which lets the Picture getter skip cache and loader.
        /// </summary>
        private bool? HasPicture
        {
            get { return _hasPicture; }
            set { _hasPicture = value; }
        }

        #endregion Public Properties

        #region Public Picture Properties

        /// <summary>
        /// Resolution order is pending edit, then known absence, then the cache under
        /// OriginalFilename, then an async load. On a first read the cache misses, LoadArtwork is
        /// queued and null is returned; OnPictureLoaded later caches the result and raises Picture,
        /// so the next read hits the cache. Every read that misses the cache while HasPicture is
        /// not false queues another load.
        /// </summary>
        public IPicture Picture
        {
            get
            {
                if (HasPictureChanged)
                {
                    return _newPicture;
                }

                if (HasPicture.HasValue && !HasPicture.Value)
                {
                    return null;
                }

                var originalFileName = this.OriginalFilename;
                var cacheImage = this.GetPictureFromCache(originalFileName);

                if (cacheImage != null)
                {
                    HasPicture = true;
                    return cacheImage;
                }

                LoadArtwork();

                return null;
            }
            // Assigning null when the file is known to have no picture is not a change; any other
            // assignment counts as one, including null on a file that has a picture, which means
            // removal.
            set
            {
                _newPicture = value;

                if (_newPicture == null && _hasPicture.HasValue && !_hasPicture.Value)
                {
                    HasPictureChanged = false;
                }
                else
                {
                    HasPictureChanged = true;
                }

                OnPropertyChanged(nameof(Picture));
                OnPropertyChanged(nameof(PictureBytes));
            }
        }

        /// <summary>
        /// The flag is cleared before queuing so that the result of this request is accepted by
        /// OnPictureLoaded.
        /// </summary>
        private void LoadArtwork()
        {
            _pictureReloadRequired = false;
            _lazyArtworkLoadingService.LoadArtwork(this);
        }

        /// <summary>
        /// If a save happened since the load was queued, the result is dropped and a fresh load
        /// starts. Otherwise it records whether a picture exists and clears a pending removal when
        /// the file turns out to have none. It caches the result, which may be null, under the
        /// given file name and notifies bindings so they re-read Picture.
        /// </summary>
        public void OnPictureLoaded(string fileName, IPicture picture)
        {
            if (_pictureReloadRequired)
            {
                LoadArtwork();
                return;
            }

            _hasPicture = picture != null;

            if (HasPictureChanged && _newPicture == null && _hasPicture.HasValue && !_hasPicture.Value)
            {
                HasPictureChanged = false;
            }

            AddPictureToCache(fileName, picture);
        
            OnPropertyChanged(nameof(Picture));
            OnPropertyChanged(nameof(PictureBytes));
        }

        /// <summary>
        /// Goes through Picture, so reading the bytes can also start an artwork load; null when
        /// there is no picture.
        /// </summary>
        public byte[] PictureBytes
        {
            get
            {
                return Picture?.Data?.Data;
            }
        }

        #endregion Public Picture Properties

        #region Properties

        /// <summary>
        /// The Has…Changed properties only query the snapshot and raise nothing themselves;
        /// SetValue notifies per field, and SnapshotValues notifies all of them at once.
        /// </summary>
        public bool HasFileNameChanged
        {
            get { return _snapshot.HasFileNameChanged(this); }
        }

        public bool HasArtistChanged
        {
            get { return _snapshot.HasArtistChanged(this); }
        }

        public bool HasAlbumChanged
        {
            get { return _snapshot.HasAlbumChanged(this); }
        }

        public bool HasTitleChanged
        {
            get { return _snapshot.HasTitleChanged(this); }
        }

        public bool HasGenreChanged
        {
            get { return _snapshot.HasGenreChanged(this); }
        }

        public bool HasGroupingChanged
        {
            get { return _snapshot.HasGroupingChanged(this); }
        }

        public bool HasYearChanged
        {
            get { return _snapshot.HasYearChanged(this); }
        }

        public bool HasKeyChanged
        {
            get { return _snapshot.HasKeyChanged(this); }
        }

        public bool HasEnergyChanged
        {
            get { return _snapshot.HasEnergyChanged(this); }
        }

        public bool HasTempoChanged
        {
            get { return _snapshot.HasTempoChanged(this); }
        }

        public bool HasCommentsChanged
        {
            get { return _snapshot.HasCommentsChanged(this); }
        }

        public bool HasComments2Changed
        {
            get { return _snapshot.HasComments2Changed(this); }
        }

        public bool HasHasID3v1Changed
        {
            get { return _snapshot.HasHasID3v1Changed(this); }
        }

        /// <summary>
        /// Private setter: notification and the HasChanges update happen only on an actual
        /// transition.
        /// </summary>
        public bool HasPictureChanged
        {
            get { return _hasPictureChanged; }
            private set
            {
                if (_hasPictureChanged != value)
                {
                    _hasPictureChanged = value;
                    OnPropertyChanged(nameof(HasPictureChanged));
                    UpdateHasChanges();
                }
            }
        }

        /// <summary>
        /// Plain auto-properties outside the DTO with no change notifications; LoadSongDetails
        /// copies them from the Song, apart from HasTraktor, which nothing here sets.
        /// </summary>
        public bool HasTraktor { get; set; }

        public double Volume { get; set; }

        public int ClippedPeaks { get; set; }

        public bool HasTooManyClippedPeaks { get; set; }

        public bool IsTooQuiet { get; set; }

        public bool IsTooLoud { get; set; }

        public bool IsTooQuietOrTooLoud { get; set; }

        public bool IsAnalyzed { get; set; }

        public bool SuggestAudioCleanup { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Makes the current state the new baseline after a save. For a picture edit, it drops
        /// cache entries under both the old and the current name, since a rename may have happened.
        /// It flags a reload so an in-flight load result is ignored, records presence, and caches
        /// the new picture under FileName. The tag baseline is then rebuilt and every Has…Changed
        /// is re-announced so bindings clear their change marks.
        /// </summary>
        public void SnapshotValues()
        {
            if (HasPictureChanged)
            {
                if (_snapshot != null)
                {
                    RemovePictureFromCache(this._snapshot.FileName);
                }

                RemovePictureFromCache(FileName);

                _pictureReloadRequired = true;

                HasPicture = _newPicture != null;
                if (_newPicture != null)
                {
                    AddPictureToCache(FileName, _newPicture);
                }
                _newPicture = null;
                HasPictureChanged = false;
            }

            // If tags are not loaded, SetTags leaves this snapshot with only FileName and
            // TagsLoaded false, and LoadIfNeeded fills it on the next load.
            _snapshot = new Snapshot();
            _snapshot.FileName = FileName;
            _snapshot.SetTags(this);

            OnPropertyChanged(nameof(HasAlbumChanged));
            OnPropertyChanged(nameof(HasArtistChanged));
            OnPropertyChanged(nameof(HasComments2Changed));
            OnPropertyChanged(nameof(HasCommentsChanged));
            OnPropertyChanged(nameof(HasEnergyChanged));
            OnPropertyChanged(nameof(HasFileNameChanged));
            OnPropertyChanged(nameof(HasTitleChanged));
            OnPropertyChanged(nameof(HasKeyChanged));
            OnPropertyChanged(nameof(HasGenreChanged));
            OnPropertyChanged(nameof(HasGroupingChanged));
            OnPropertyChanged(nameof(HasHasID3v1Changed));
            OnPropertyChanged(nameof(HasTempoChanged));
            OnPropertyChanged(nameof(HasYearChanged));
            this.UpdateHasChanges();
        }

        /// <summary>
        /// Restores FileName and, when the baseline holds tags, each tag through its setter, so
        /// each field raises its own notifications. It then drops any pending picture edit and
        /// notifies Picture so the cached artwork shows again.
        /// </summary>
        public void UndoChanges()
        {
            if (_snapshot != null)
            {
                _snapshot.RestoreToSnapshot(this);
            }

            if (_newPicture != null || HasPictureChanged)
            {
                _newPicture = null;
                HasPictureChanged = false;
                OnPropertyChanged(nameof(Picture));
                OnPropertyChanged(nameof(PictureBytes));
            }

            UpdateHasChanges();
        }

        /// <summary>
        /// HasChanges is true when a picture edit is pending or the snapshot reports a difference;
        /// with no snapshot only the picture counts.
        /// </summary>
        private void UpdateHasChanges()
        {
            var hasChanges = HasPictureChanged || (_snapshot?.HasChanges(this) ?? false);
            if (hasChanges != _hasChanges)
            {
                _hasChanges = hasChanges;
                OnPropertyChanged(nameof(HasChanges));
            }
        }

        public bool HasChanges
        {
            get { return _hasChanges; }
        }

        /// <summary>
        /// Case-insensitive, current-culture substring match that stops at the first matching
        /// field. Null nullable ints format as an empty string, so Year, Energy and Tempo match
        /// only when they hold a value. Reading the tag properties loads the file's tags if needed.
        /// </summary>
        public bool DoFieldsContain(string searchValue)
        {
            return FileName.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Artist.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Album.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Title.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Genre.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Grouping.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Year.ToString().Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Key.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Energy.ToString().Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Tempo.ToString().Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Comments.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase)
                    || Comments2.Contains(searchValue, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// FileName goes through its base setter, and the new snapshot holds only that name with
        /// TagsLoaded false, so the first successful LoadIfNeeded supplies the tag baseline.
        /// </summary>
        private void LoadSongDetails(Song song)
        {
            this.FileName = song.File;
            this.Volume = song.OverallVolume;
            this.ClippedPeaks = song.FixableClippedPeaksCount;
            this.HasTooManyClippedPeaks = song.HasTooManyClippedPeaks;
            this.IsTooQuiet = song.IsTooQuiet;
            this.IsTooLoud = song.IsTooLoud;
            this.IsTooQuietOrTooLoud = song.IsTooQuietOrTooLoud;
            this.SuggestAudioCleanup = song.SuggestAudioCleanup;
            this.IsAnalyzed = song.IsAnalyzed;
            this._snapshot = new Snapshot { FileName = this.FileName };
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Prefers the name the file had at the last snapshot while that file still exists.
        /// Example: snapshot "a.mp3" and FileName edited to "b.mp3" returns "a.mp3" as long as
        /// a.mp3 is on disk; once it is gone, the current FileName is used.
        /// </summary>
        public string OriginalFilename
        {
            get
            {
                if (_snapshot != null && System.IO.File.Exists(_snapshot.FileName))
                {
                    return _snapshot.FileName;
                }

                return this.FileName;
            }
        }

        /// <summary>
        /// Returns quietly when already loading, already loaded, or the file is missing; a missing
        /// file or a failed read leaves TagsLoaded false, so the next tag access tries again.
        /// </summary>
        public void LoadIfNeeded()
        {
            if (_isLoading)
            {
                return;
            }

            if (TagsLoaded)
            {
                return;
            }

            var originalFileName = this.OriginalFilename;

            if (!System.IO.File.Exists(originalFileName))
            {
                return;
            }

            try
            {
                // The flag is set inside the try so that the finally block always clears it, even
                // if opening the file throws.
                _isLoading = true;

                lock (_fileLock)
                {
                    using (var aFile = File.Create(originalFileName))
                    {
                        this.ReadTags(aFile);

                        // Must be set before SetTags, which does nothing while the model's
                        // TagsLoaded is false.
                        this.TagsLoaded = true;

                        // Only the first successful load seeds the baseline; later snapshots come
                        // from SnapshotValues.
                        if (TagsLoaded && !_snapshot.TagsLoaded)
                        {
                            _snapshot.SetTags(this);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceException(originalFileName, ex);
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// Prefixing keeps these entries apart from other users of the shared cache; "a.mp3"
        /// becomes "EditableTrackTags : a.mp3".
        /// </summary>
        private string GetCacheKeyFromFileName(string filename)
        {
            return "EditableTrackTags : " + filename;
        }

        public void RemovePictureFromCache(string fileName)
        {
            _pictureCacheService.RemoveFromCache(GetCacheKeyFromFileName(fileName));
        }

        public TagLib.IPicture GetPictureFromCache(string fileName)
        {
            return _pictureCacheService.GetFromCache(GetCacheKeyFromFileName(fileName)) as TagLib.IPicture;
        }

        public void AddPictureToCache(string fileName, TagLib.IPicture picture)
        {
            _pictureCacheService.AddToCache(GetCacheKeyFromFileName(fileName), picture);
        }

        /// <summary>
        /// Writes the DTO directly, bypassing SetValue, so loading raises no per-field
        /// notifications and marks nothing as changed. Comments2 is left as it is. HasID3v2 and
        /// HasSerato are read for display only; the Snapshot never compares them.
        /// </summary>
        private void ReadTags(File file)
        {
            TagManipulator tagManipulator = _tagManipulatorFactory.GetFor(file);
            this.DTO.Title = tagManipulator.ReadTitle();
            this.DTO.Artist = tagManipulator.ReadArtist();
            this.DTO.Album = tagManipulator.ReadAlbum();
            this.DTO.Tempo = (int?)tagManipulator.ReadCustomTempo();
            this.DTO.Genre = tagManipulator.ReadGenre();
            this.DTO.Grouping = tagManipulator.ReadGrouping();
            this.DTO.Year = tagManipulator.ReadYear();
            this.DTO.Key = tagManipulator.ReadKey();
            this.DTO.Comments = tagManipulator.ReadComments();
            this.DTO.Energy = tagManipulator.ReadEnergyLevel();
            this.DTO.HasID3v1 = tagManipulator.HasID3V1Tag();
            this.DTO.HasID3v2 = tagManipulator.HasID3V2Tag();
            this.DTO.HasSerato = tagManipulator.HasSeratoTag();
        }

        /// <summary>
        /// Re-reads the file after it was retagged elsewhere. For every field the user has not
        /// edited, it updates the snapshot first and then the model, so the setter's
        /// UpdateHasChanges sees equal values and flags nothing. Edited fields keep the user's
        /// value. Year and the tag flags are refreshed in the snapshot only, leaving the model's
        /// values as they are.
        /// </summary>
        public void OnRetagged()
        {
            var originalFileName = this.OriginalFilename;

            if (!System.IO.File.Exists(originalFileName))
            {
                return;
            }

            try
            {
                // Setters called below run LoadIfNeeded through SetValue; this flag makes those
                // calls return without reopening the file.
                _isLoading = true;

                lock (_fileLock)
                {
                    using (var aFile = File.Create(originalFileName))
                    {
                        TagManipulator tagManipulator = _tagManipulatorFactory.GetFor(aFile);

                        // Each Has…Changed check is made before that field is overwritten, so it
                        // reflects the user's edit and not the refresh.
                        if (!this.HasTitleChanged)
                        {
                            _snapshot.Title = tagManipulator.ReadTitle();
                            this.Title = _snapshot.Title;
                        }

                        if (!this.HasArtistChanged)
                        {
                            _snapshot.Artist = tagManipulator.ReadArtist();
                            this.Artist = _snapshot.Artist;
                        }

                        if (!this.HasAlbumChanged)
                        {
                            _snapshot.Album = tagManipulator.ReadAlbum();
                            this.Album = _snapshot.Album;
                        }

                        if (!this.HasTempoChanged)
                        {
                            _snapshot.Tempo = (int?)tagManipulator.ReadCustomTempo();
                            this.Tempo = _snapshot.Tempo;
                        }

                        if (!this.HasGenreChanged)
                        {
                            _snapshot.Genre = tagManipulator.ReadGenre();
                            this.Genre = _snapshot.Genre;
                        }

                        if (!this.HasGroupingChanged)
                        {
                            _snapshot.Grouping = tagManipulator.ReadGrouping();
                            this.Grouping = _snapshot.Grouping;
                        }

                        if (!this.HasCommentsChanged)
                        {
                            _snapshot.Comments = tagManipulator.ReadComments();
                            this.Comments = _snapshot.Comments;
                        }

                        if (!this.HasEnergyChanged)
                        {
                            _snapshot.Energy = tagManipulator.ReadEnergyLevel();
                            this.Energy = _snapshot.Energy;
                        }

                        if (!this.HasKeyChanged)
                        {
                            _snapshot.Key = tagManipulator.ReadKey();
                            this.Key = _snapshot.Key;
                        }

                        _snapshot.Year = tagManipulator.ReadYear();
                        _snapshot.HasID3v1 = tagManipulator.HasID3V1Tag();
                        _snapshot.HasID3v2 = tagManipulator.HasID3V2Tag();
                        _snapshot.HasSerato = tagManipulator.HasSeratoTag();
                    }
                }
            }
            catch (Exception ex)
            {
                TraceException(originalFileName, ex);
            }
            finally
            {
                _isLoading = false;
            }
        }

        /// <summary>
        /// Writes to the current FileName, not OriginalFilename. WriteTags compares against the old
        /// snapshot, so it must finish before SnapshotValues replaces it. If opening or writing
        /// throws, the exception reaches the caller before SnapshotValues runs, and the edits stay
        /// pending.
        /// </summary>
        public void SaveChanges()
        {
            lock (_fileLock)
            {
                using (var aFile = File.Create(FileName))
                {
                    this.WriteTags(aFile);
                }
            }

            this.SnapshotValues();
        }

        /// <summary>
        /// Writes only fields whose Has…Changed is true and saves once at the end. A cleared Tempo
        /// is written as 0. Picture passes the pending picture, which is null for a removal.
        /// Comments2 and HasID3v2 are not written.
        /// </summary>
        private void WriteTags(File file)
        {
            TagManipulator tagManipulator = _tagManipulatorFactory.GetFor(file);

            if (this.HasArtistChanged)
            {
                tagManipulator.WriteArtist(this.Artist);
            }

            if (this.HasAlbumChanged)
            {
                tagManipulator.WriteAlbum(this.Album);
            }

            if (HasTempoChanged)
            {
                tagManipulator.WriteCustomTempo((uint?)this.Tempo ?? 0);
            }

            if (this.HasEnergyChanged)
            {
                tagManipulator.WriteEnergyLevel(this.Energy);
            }

            if (this.HasGenreChanged)
            {
                tagManipulator.WriteGenre(this.Genre);
            }

            if (this.HasGroupingChanged)
            {
                tagManipulator.WriteGrouping(this.Grouping);
            }

            if (this.HasYearChanged)
            {
                tagManipulator.WriteYear(this.Year);
            }

            if (this.HasTitleChanged)
            {
                tagManipulator.WriteTitle(this.Title);
            }

            if (this.HasKeyChanged)
            {
                tagManipulator.WriteKey(this.Key);
            }

            if (this.HasCommentsChanged)
            {
                tagManipulator.WriteComments(this.Comments);
            }

            if (this.HasPictureChanged)
            {
                tagManipulator.WritePicture(this.Picture);
            }

            // Strips ID3v1 only when the user unchecked it and the file actually carries one.
            if (!this.HasID3v1 && tagManipulator.HasID3V1Tag())
            {
                tagManipulator.RemoveID3v1Tag();
            }

            tagManipulator.Save();
        }

        /// <summary>
        /// Reads the picture under the file lock and posts the result to the WPF dispatcher, since
        /// OnPictureLoaded raises property notifications. A failed read is ignored, and a null
        /// picture is still posted, recording the file as having none. A missing file posts
        /// nothing, leaving HasPicture unknown.
        /// </summary>
        public void LoadArtworkWorkerThread(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
            {
                return;
            }

            IPicture picture = null;

            try
            {
                lock (_fileLock)
                {
                    using (var aFile = File.Create(fileName))
                    {
                        TagManipulator tagManipulator = _tagManipulatorFactory.GetFor(aFile);
                        picture = SelectPicture(tagManipulator.ReadPictures());
                    }
                }
            }
            catch (Exception)
            {
            }

            Application.Current.Dispatcher.BeginInvoke(
                new Action
               (
                   () =>
                   {
                       this.OnPictureLoaded(fileName, picture);
                   }),
               DispatcherPriority.Normal);
        }

        /// <summary>
        /// Takes the first picture in list order whose type is front cover, back cover or artist,
        /// so a back cover listed before the front cover wins; otherwise the first picture. A null
        /// or empty list gives null.
        /// </summary>
        private static IPicture SelectPicture(IList<IPicture> pictures)
        {
            if (pictures == null)
            {
                return null;
            }

            var firstFrontCover = pictures.FirstOrDefault(p =>
                   p.Type == PictureType.FrontCover
                || p.Type == PictureType.BackCover
                || p.Type == PictureType.Artist);

            return firstFrontCover ?? pictures.FirstOrDefault();
        }

        #endregion Private Methods

        #region Private TraceException

        /// <summary>
        /// Every read failure in this class is reported under the same tag-read event code, with
        /// the path that was opened.
        /// </summary>
        private static void TraceException(string fileName, Exception ex)
        {
            Tracing.TraceHandledError(Tracing.EventCodes.AudioFileReadTagsError,
                fileName,
                ex);
        }

        /// <summary>
        /// String equality here is ordinal and case-sensitive, so paths that differ only in case
        /// are not equal.
        /// </summary>
        public bool Equals(EditableTrackTagsModel other)
        {
            return this.FileName == other.FileName;
        }

        public override int GetHashCode()
        {
            return FileName.GetHashCode();
        }

        #endregion Private TraceException

        #region Snapshot Structure

        /// <summary>
        /// Reuses TrackTagsDTO as a baseline copy: FileName is always meaningful, while the tag
        /// fields count only once TagsLoaded is true.
        /// </summary>
        private class Snapshot : TrackTagsDTO
        {
            /// <summary>
            /// Copies the twelve editable tag fields through the model's getters; it does nothing
            /// while the model has no loaded tags.
            /// </summary>
            public void SetTags(EditableTrackTagsModel model)
            {
                if (!model.TagsLoaded)
                {
                    return;
                }

                this.Artist = model.Artist;
                this.Album = model.Album;
                this.Energy = model.Energy;
                this.Title = model.Title;
                this.Genre = model.Genre;
                this.Grouping = model.Grouping;
                this.Year = model.Year;
                this.Key = model.Key;
                this.HasID3v1 = model.HasID3v1;
                this.Tempo = model.Tempo;
                this.Comments = model.Comments;
                this.Comments2 = model.Comments2;
                this.TagsLoaded = true;
            }

            /// <summary>
            /// FileName is always restored; tags only when the baseline holds them. Each assignment
            /// goes through SetValue, raising that field's notifications.
            /// </summary>
            public void RestoreToSnapshot(EditableTrackTagsModel model)
            {
                model.FileName = this.FileName;
                if (this.TagsLoaded)
                {
                    model.Artist = this.Artist;
                    model.Album = this.Album;
                    model.Energy = this.Energy;
                    model.Title = this.Title;
                    model.Genre = this.Genre;
                    model.Grouping = this.Grouping;
                    model.Year = this.Year;
                    model.Key = this.Key;
                    model.HasID3v1 = this.HasID3v1;
                    model.Tempo = this.Tempo;
                    model.Comments = this.Comments;
                    model.Comments2 = this.Comments2;
                }
            }

            /// <summary>
            /// A file-name difference alone counts as a change; tag differences count only when
            /// both sides have loaded tags.
            /// </summary>
            public bool HasChanges(EditableTrackTagsModel model)
            {
                if (HasFileNameChanged(model))
                {
                    return true;
                }

                if (this.TagsLoaded && model.TagsLoaded)
                {
                    if (
                        HasArtistChanged(model)
                        || HasAlbumChanged(model)
                        || HasEnergyChanged(model)
                        || HasTitleChanged(model)
                        || HasGenreChanged(model)
                        || HasGroupingChanged(model)
                        || HasKeyChanged(model)
                        || HasHasID3v1Changed(model)
                        || HasTempoChanged(model)
                        || HasYearChanged(model)
                        || HasCommentsChanged(model)
                        || HasComments2Changed(model)
                        )
                        return true;
                }

                return false;
            }

            /// <summary>
            /// These comparisons use !=, so strings compare ordinally and case-sensitively: "Rock"
            /// against "rock" counts as a change, and so does null against "". Two null ints count
            /// as equal.
            /// </summary>
            public bool HasComments2Changed(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Comments2 != this.Comments2;
            }

            public bool HasCommentsChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Comments != this.Comments;
            }

            public bool HasTempoChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Tempo != this.Tempo;
            }

            public bool HasHasID3v1Changed(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.HasID3v1 != this.HasID3v1;
            }

            public bool HasKeyChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Key != this.Key;
            }

            public bool HasGroupingChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Grouping != this.Grouping;
            }

            public bool HasYearChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Year != this.Year;
            }

            public bool HasGenreChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Genre != this.Genre;
            }

            public bool HasTitleChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Title != this.Title;
            }

            public bool HasEnergyChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Energy != this.Energy;
            }

            public bool HasAlbumChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Album != this.Album;
            }

            public bool HasArtistChanged(EditableTrackTagsModel model)
            {
                return this.TagsLoaded && model.TagsLoaded && model.Artist != this.Artist;
            }

            /// <summary>
            /// Not gated on TagsLoaded, so a rename is detected even before any tags are read.
            /// </summary>
            public bool HasFileNameChanged(EditableTrackTagsModel model)
            {
                return model.FileName != FileName;
            }
        }

        #endregion Snapshot Structure
    }
}
