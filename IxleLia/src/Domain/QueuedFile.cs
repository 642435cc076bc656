/*
 * Represents one audio file in the analysis queue and exposes its values to bound views through
 * change notifications. Most fields are read and written with Interlocked so worker threads and
 * the UI can share an instance, while pending-action flags use ProcessingLock and artwork has its
 * own lock. Displayed values come from the stored Song when one is recorded and otherwise from
 * interim audio and key analysis results. Once EnableOnDemandArtwork has run, reading Artwork
 * checks a shared picture cache and otherwise queues the file with LazyArtworkLoadingService,
 * which later calls SetArtwork. Identity rests on the song ID when both sides have a song,
 * otherwise on the original path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using IxleLia.Audio;
using IxleLia.Audio.Tagging;
using IxleLia.Data;
using IxleLia.Framework.Extensions;
using IxleLia.Analysis5.Contracts;
using IxleLia.Services;
using NHibernate;

namespace IxleLia.Domain
{
    public class QueuedFile : INotifyPropertyChanged
    {
        /// <summary>
        /// CancelAnalysis signals the token handed out by CancellationToken, so work holding that
        /// token can observe the cancel.
        /// </summary>
        private readonly CancellationTokenSource _cancellationToken = new CancellationTokenSource();
        private readonly object _processingLock = new object();

        /// <summary>
        /// Set once in the constructor and never changed by a rename, so WasRenamed and path-based
        /// equality use it.
        /// </summary>
        private readonly string _originalPath;
        private string _fullPath;
        private string _fileName;
        private Song _song;
        private int _status;
        private int _progress;
        private AudioFileTags _tags;
        private string _errorText;
        private AudioAnalysisResult _audioAnalysis;

        private int _errorType;
        private SongAnalysisResult _songAnalysisResult;
        /// <summary>
        /// Static and shared by every instance, keyed by song ID text, so files holding the same
        /// song share one cached picture.
        /// </summary>
        private static PictureCacheService _pictureCacheService = new PictureCacheService();

        /// <summary>
        /// Null until EnableOnDemandArtwork runs; Artwork checks _sessionFactory first, so before
        /// that call it never reaches this service.
        /// </summary>
        private static LazyArtworkLoadingService _lazyArtworkLoadingService;
        private static Lazy<ISessionFactory> _sessionFactory;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Replaces both statics; until it is called, Artwork only returns the stored field.
        /// </summary>
        public static void EnableOnDemandArtwork(Lazy<ISessionFactory> sessionFactory)
        {
            _sessionFactory = sessionFactory;
            _lazyArtworkLoadingService = new LazyArtworkLoadingService(sessionFactory);
        }

        public CancellationToken CancellationToken => _cancellationToken.Token;

        public AudioFileTags Tags
        {
            // Comparing against null and writing null leaves the field unchanged, so this acts as
            // a fenced read of the current reference.
            get => Interlocked.CompareExchange(ref _tags, (AudioFileTags) null, (AudioFileTags) null);

            set
            {
                Interlocked.Exchange(ref _tags, value);
                // Notifies on every assignment, even with the same value, unlike Status and
                // Progress.
                OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Tags));
            }
        }

        /// <summary>
        /// Callers lock on this around the Pending flags, which do not lock themselves, so
        /// HasActionPending sees a consistent set.
        /// </summary>
        public object ProcessingLock => _processingLock;
        
        public bool PendingDeleteExportedCuePoints { get; set; }
        public bool PendingRetag { get; set; }
        public bool PendingAudioAnalysis { get; set; }
        public bool PendingAddToCollections { get; set; }
        public bool IsProcessing { get; set; }
        public bool IsFromDatabase { get; private set; }

        public bool HasActionPending
        {
            get
            {
                lock (ProcessingLock)
                {
                    return PendingDeleteExportedCuePoints ||
                           PendingRetag || PendingAudioAnalysis || PendingAddToCollections;
                }
            }
        }

        /// <summary>
        /// Guards _artwork and _hasArtworkBeenSet together.
        /// </summary>
        private object _artworkLock = new object();

        public QueuedFile(string fullPath)
        {
            _originalPath = fullPath;
            FullPath = fullPath;
            InitialCollectionIds = new List<Guid>();
        }

        /// <summary>
        /// Starts as Completed and records the song without notifications or an artwork flush,
        /// since no view is bound yet.
        /// </summary>
        public QueuedFile(Song song, bool isFromDatabase)
        {
            _originalPath = song.File;
            FullPath = song.File;
            Status = QueuedFileStatus.Completed;
            IsFromDatabase = isFromDatabase;
            RecordSongInternal(song);
            InitialCollectionIds = new List<Guid>();
        }

        public string FileName => _fileName;

        public string OriginalPath => _originalPath;

        public List<Guid> InitialCollectionIds { get; set; }

        public string FullPath
        {
            get { return Interlocked.CompareExchange(ref _fullPath, (string) null, (string) null); }
            private set
            {
                Interlocked.Exchange(ref _fullPath, value);
                // The display name drops folder and extension, so a path ending in
                // /music/Intro.mp3 gives Intro.
                Interlocked.Exchange(ref _fileName, Path.GetFileNameWithoutExtension(value));
            }
        }

        /// <summary>
        /// Only the current path changes; OriginalPath stays, so WasRenamed becomes true.
        /// </summary>
        public void NotifyRename(string newPath)
        {
            FullPath = newPath;
        }

        public QueuedFileStatus Status
        {
            get => (QueuedFileStatus) Interlocked.CompareExchange(ref _status, 0, 0);
            set
            {
                // Exchange returns the previous value, so a notification is raised only when the
                // status actually changes.
                if (Interlocked.Exchange(ref _status, (int) value) != (int) value)
                    OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Status));
            }
        }

        public bool IsIncludedInQueueCount { get; set; }

        public int Progress
        {
            get { return Interlocked.CompareExchange(ref _progress, 0, 0); }
            set
            {
                if (Interlocked.Exchange(ref _progress, value) != value)
                    OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Progress));
            }
        }

        public string ErrorText
        {
            get { return Interlocked.CompareExchange(ref _errorText, (string) null, (string) null); }
            set
            {
                Interlocked.Exchange(ref _errorText, value);
                OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => ErrorText));
            }
        }

        public AudioAnalysisResult AudioAnalysis =>
            Interlocked.CompareExchange(ref _audioAnalysis, (AudioAnalysisResult) null, (AudioAnalysisResult) null);

        /// <summary>
        /// Notifies Tempo and OverallEnergy; when a Song is recorded both still come from the song.
        /// </summary>
        public void RecordAudioAnalysisResult(AudioAnalysisResult result)
        {
            Interlocked.Exchange(ref _audioAnalysis, result);
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Tempo));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => OverallEnergy));
        }

        /// <summary>
        /// Raises no notification, so key and segment views refresh only when RecordSong later
        /// raises them.
        /// </summary>
        public void RecordKeyDetectionResult(SongAnalysisResult result)
        {
            Interlocked.Exchange(ref _songAnalysisResult, result);
        }

        public void RecordSong(Song song)
        {
            RecordSongInternal(song);

            // Artwork is cleared before the notifications, so views rereading Artwork for the new
            // song trigger a fresh lookup instead of showing the previous picture.
            FlushArtwork();

            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Song));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Tempo));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => OverallEnergy));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Artwork));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => ArtworkBytes));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => InitialKey));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => SecondKey));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => EnergySegmentCount));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => ClippedPeaksCount));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Volume));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Grouping));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Genre));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Album));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Year));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => IsAnalyzed));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => DateAdded));
        }

        private void RecordSongInternal(Song song)
        {
            Interlocked.Exchange(ref _song, song);
        }

        /// <summary>
        /// Drops both interim results, after which values come only from the Song or fall back to
        /// defaults.
        /// </summary>
        public void AnalysisCompleted()
        {
            Interlocked.Exchange(ref _audioAnalysis, null);
            Interlocked.Exchange(ref _songAnalysisResult, null);
        }

        public double? Tempo
        {
            get
            {
                // Each source is read once into a local so the checks and the returned value use
                // the same snapshot.
                Song song = Song;
                AudioAnalysisResult analysis = AudioAnalysis;

                if (song != null)
                    return song.Tempo;

                // Without a song or analysis this returns 0, not null.
                return analysis == null ? 0 : analysis.Tempo;
            }
        }

        public CamelotKey InitialKey
        {
            get
            {
                Song song = Song;
                var analysisResult = SongAnalysisResult;
                if (song != null)
                    return song.MainKey;

                // Without segments this gives Unknown, whereas SecondKey gives None in the same
                // case.
                if (analysisResult?.Segments == null || analysisResult.Segments.Count <= 0)
                    return CamelotKey.Unknown;

                return CamelotKey.FromCamelot(analysisResult.KeySummary.MainKey);
            }
        }

        public CamelotKey SecondKey
        {
            get
            {
                Song song = Song;
                var analysisResult = SongAnalysisResult;
                if (song != null)
                    return song.SecondKey;

                if (analysisResult?.Segments == null || analysisResult.Segments.Count <= 0)
                    return CamelotKey.None;

                return CamelotKey.FromCamelot(analysisResult.KeySummary.SecondKey);
            }
        }

        public int? OverallEnergy
        {
            get
            {
                Song song = Song;
                SongAnalysisResult analysisResult = SongAnalysisResult;

                if (song != null)
                    return song.OverallEnergy;

                return analysisResult?.OverallEnergy;
            }
        }

        public int EnergySegmentCount
        {
            get
            {
                Song song = Song;
                SongAnalysisResult analysisResult = SongAnalysisResult;

                if (song != null)
                    return song.EnergySegmentsCount;

                return analysisResult?.EnergyLevelSegments == null ? 0 : analysisResult.EnergyLevelSegments.Count;
            }
        }

        /// <summary>
        /// These come only from the Song, giving 0 or null before one is recorded.
        /// </summary>
        public int ClippedPeaksCount => Song == null ? 0 : Song.FixableClippedPeaksCount;

        public double Volume => Song == null ? 0 : Song.OverallVolume;

        public string Grouping => Song == null ? null : Song.Grouping;

        public string Genre => Song == null ? null : Song.Genre;

        public string Album => Song == null ? null : Song.Album;

        public int? Year => Song == null ? (int?) null : Song.Year;

        public bool HasArtworkBeenSet => _hasArtworkBeenSet;

        protected byte[] _artwork;
        protected bool _hasArtworkBeenSet;
        
        private void FlushArtwork()
        {
            lock (_artworkLock)
            {
                _artwork = null;
                _hasArtworkBeenSet = false;
            }
        }
        private byte[] GetCache(Guid id)
        {
            return _pictureCacheService.GetFromCache(id.ToString()) as byte[];
        }

        private void SetCache(Guid id, byte[] bytes)
        {
            _pictureCacheService.AddToCache(id.ToString(), bytes);
        }
        
        /// <summary>
        /// Returns the stored field when already set, when on-demand loading is off, or when there
        /// is no song ID; otherwise it tries the shared cache and, on a miss, queues a load and
        /// returns the current field, usually null, with the real bytes arriving later through
        /// SetArtwork.
        /// </summary>
        public byte[] Artwork
        {
            get
            {
                Song song;
                lock (_artworkLock)
                {
                    if (_hasArtworkBeenSet || _sessionFactory == null)
                        return _artwork;

                    song = Song;
                    if (song == null || song.ID == Guid.Empty)
                        return _artwork;
                }

                // The cache lookup and queueing run outside _artworkLock.
                byte[] bytes = GetCache(song.ID);

                if (bytes != null)
                    return bytes;

                // Every read that misses the cache queues another request; the service merges
                // repeats of the same file within one batch.
                _lazyArtworkLoadingService.LoadArtwork(this);

                lock (_artworkLock)
                {
                    return _artwork;
                }
            }
        }
        
        
        /// <summary>
        /// Caches the bytes under the requested ID before checking the current song, so a result
        /// for a song this file no longer holds still fills the shared cache. When the ID no longer
        /// matches, it returns without raising notifications.
        /// </summary>
        public void SetArtwork(byte[] artwork, Guid id)
        {
            SetCache(id, artwork);

            lock (_artworkLock)
            {
                if (id != Song?.ID)
                    return;

                if (artwork == null)
                {
                    _artwork = artwork;
                    _hasArtworkBeenSet = true;
                }
            }

            // These notifications make bound views reread Artwork, which then finds the newly
            // cached bytes.
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => Artwork));
            OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => ArtworkBytes));
        }

        public byte[] ArtworkBytes => Artwork;

        /// <summary>
        /// Unlike Tempo, an interim audio analysis takes priority over the stored Song here.
        /// </summary>
        public bool IsAnalyzed
        {
            get
            {
                if (AudioAnalysis == null)
                    return Song == null ? false : Song.IsAnalyzed;
                return AudioAnalysis.IsAnalyzed;
            }
        }

        public bool HasTitleTag
        {
            get
            {
                AudioFileTags tags = Tags;
                if (tags == null)
                    return false;

                return !tags.Title.IsNullOrEmpty();
            }
        }

        public bool HasArtistTag
        {
            get
            {
                AudioFileTags tags = Tags;
                if (tags == null)
                    return false;

                return !tags.Artist.IsNullOrEmpty();
            }
        }

        public Song Song => Interlocked.CompareExchange(ref _song, (Song) null, (Song) null);

        public SongAnalysisResult SongAnalysisResult => Interlocked.CompareExchange(ref _songAnalysisResult, null, null);

        /// <summary>
        /// True once NotifyRename has set a path different from the one given at construction.
        /// </summary>
        public bool WasRenamed => _fullPath != _originalPath;

        public AnalysisErrorType ErrorType
        {
            get { return (AnalysisErrorType) Interlocked.CompareExchange(ref _errorType, 0, 0); }
            set
            {
                Interlocked.Exchange(ref _errorType, (int) value);
                OnPropertyChanged(SymbolExtensions.GetPropertySymbol(() => ErrorType));
            }
        }

        /// <summary>
        /// Without a song this is the current time at each read, so the value changes between
        /// reads.
        /// </summary>
        public DateTime DateAdded => Song == null ? DateTime.Now : Song.DateAdded;
        public LibraryTypes? Library { get; set; }

        public void CancelAnalysis()
        {
            _cancellationToken.Cancel();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stricter than Equals: the same identity and also the same current path and status.
        /// </summary>
        public bool DataEquals(QueuedFile other)
        {
            if (!Equals(other))
                return false;

            if (FullPath != other.FullPath)
                return false;

            if (Status != other.Status)
                return false;

            return true;
        }

        /// <summary>
        /// Compares by song ID only when both have a song; if either lacks one, two files match
        /// when their original paths match, regardless of song.
        /// </summary>
        public virtual bool Equals(QueuedFile other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (Song != null && other.Song != null)
                return other.Song.ID.Equals(Song.ID);

            return other.OriginalPath == OriginalPath;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // An exact type check, so a subclass instance is never equal to a QueuedFile through
            // this override.
            if (obj.GetType() != typeof(QueuedFile))
                return false;

            return Equals((QueuedFile) obj);
        }

        public static bool operator ==(QueuedFile left, QueuedFile right)
        {
            // The static object.Equals handles null on either side before calling the override, so
            // comparing two nulls gives true.
            return Equals(left, right);
        }

        public static bool operator !=(QueuedFile left, QueuedFile right)
        {
            return !Equals(left, right);
        }
    }
}
