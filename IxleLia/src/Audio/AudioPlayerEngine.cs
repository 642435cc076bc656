/*
 * Drives single-track playback for the UI thread. Setting AudioFile closes any previous track,
 * then either opens the new file in a FlowAudioPlayer and marks the song loaded, or records an
 * error message when the file is missing or cannot be opened. While playing, a 10 ms dispatcher
 * timer copies the player's position into PlaybackPosition, and a guard flag keeps that copy from
 * being sent back to the player as a seek. Song metadata (name, artist, key, energy, tempo, energy
 * segments) feeds derived properties such as the cue points and the cue point limit. Every change
 * is announced through PropertyChanged, and nearly all members call VerifyAccess, so the engine
 * must be created and used on its dispatcher thread.
 */
using IxleLia.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows.Threading;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Messages;
using Sentry;

namespace IxleLia.Audio
{
    public class AudioPlayerEngine : DispatcherObject, INotifyPropertyChanged
    {
        public const int NumberOfPeaksDisplayedInWaveForm = 1400;
        /// <summary>
        /// True only while UpdateMediaPosition writes the player's own position into
        /// PlaybackPosition; HandlePlaybackPositionChanged checks it so that write does not reach
        /// the player.
        /// </summary>
        private bool _internalPositionUpdate;
        private readonly FlowAudioPlayer _mediaElement = new FlowAudioPlayer();
        private IAudioPeakReader _audioPeakReader;
        private readonly Messenger _messenger;
        /// <summary>
        /// Peak-reading result for the open file; CloseFile cancels it through its
        /// CancellationToken, and ApplyAccurateDuration reads its ActualDuration.
        /// </summary>
        private ReadAudioPeaksResult _currentAudioPeakResult;
        private IDisposable _audioPeakResultCompletedSubscription;
        private string _errorMessage;
        private bool _hasMediaError;

        private DispatcherTimer _positionUpdateTimer = new DispatcherTimer();
        private static readonly TimeSpan SeekInterval = TimeSpan.FromSeconds(1);
        private double _peakLength;
        private ObservableCollection<AudioPeakValues> _audioPeaks;
        private bool _isSongLoaded;
        private double _volume;
        private IList<SongSegment> _songSegments;
        private TimeSpan _playbackPosition;
        private TimeSpan _duration;
        private double? _tempo;
        private string _songName;
        private MediaState _mediaState;
        private string _audioFile;
        private string _audioFileName;
        /// <summary>
        /// Set once Duration came from the peak result's ActualDuration; HandleMediaOpened then
        /// leaves Duration alone, and CloseFile clears the flag again.
        /// </summary>
        private bool _hasAccurateDuration;
        private IList<SongEnergySegment> _energySegments;
        private IList<SongEnergySegment> _cuePoints;
        private CamelotKey _mainKey;
        private Guid? _songId;
        private bool _isInvalidSong;
        /// <summary>
        /// Current cue point count compared with the limit of eight in CanAddCuePoints; whichever
        /// of the cue point message, EnergySegments or CuePoints was set last decides its value.
        /// </summary>
        private int _numberOfCuePoints;
        private string _artistName;
        private int? _overallEnergy;
        private bool _isSongAnalyzed;

        public AudioPlayerEngine(IAudioPeakReader audioPeakReader, Messenger messenger)
        {
            // The timer ticks on the dispatcher, so each position read happens on the UI thread;
            // only Play starts it, and Pause and Stop halt it.
            _positionUpdateTimer.Tick += (sender, args) => UpdateMediaPosition();
            _positionUpdateTimer.Interval = TimeSpan.FromMilliseconds(10);
            _mediaElement.MediaOpened += HandleMediaOpened;
            _mediaElement.MediaFailed += HandleMediaFailed;
            // The player's stop event is routed through Stop, so the timer halts and MediaState
            // returns to Stopped when the player reports that it stopped.
            _mediaElement.MediaStopped += HandleMediaEnded;
            _audioPeakReader = audioPeakReader;
            _messenger = messenger;


            // Messages are moved onto the dispatcher before the handler runs, because it raises
            // property changes whose getters call VerifyAccess.
            _messenger.Messages<CuePointAmountChangedMessage>()
                .ObserveOnDispatcher()
                .Subscribe(HandleCuePointsChanged);
        }

        private void HandleCuePointsChanged(CuePointAmountChangedMessage message)
        {
            _numberOfCuePoints = message.AmountOfCuePoints;
            this.RaisePropertyChanged(() => CanAddCuePoints);
            this.RaisePropertyChanged(() => AddCuePointHint);
        }

        /// <summary>
        /// Adding is allowed only for a loaded, analyzed song with fewer than eight cue points: a
        /// count of 7 allows one more, and a count of 8 blocks it.
        /// </summary>
        public bool CanAddCuePoints => IsSongLoaded && IsSongAnalyzed && _numberOfCuePoints < 8;

        /// <summary>
        /// Returns the limit message whenever CanAddCuePoints is false, so the same text also
        /// appears for a song that is unloaded or not analyzed.
        /// </summary>
        public string AddCuePointHint
        {
            get
            {
                if (!CanAddCuePoints)
                {
                    return
                        "Max Cue Points (8) reached. Delete some cue points or move an existing one";
                }

                return null;
            }
        }

        private void HandleMediaEnded(object sender, EventArgs e)
        {
            Stop();
        }

        /// <summary>
        /// Sets the error state and unloads the song; the path in AudioFile is left as it was.
        /// </summary>
        private void HandleMediaFailed(object sender, MediaFailedEventArgs e)
        {
            HasMediaError = true;
            IsSongLoaded = false;
            ErrorMessage = "Audio file could not be decoded.";
        }

        /// <summary>
        /// Takes the player's duration only when no accurate duration from the peak result has been
        /// applied, so opening the file does not replace the more exact value.
        /// </summary>
        private void HandleMediaOpened(object sender, EventArgs e)
        {
            if (!_hasAccurateDuration)
            {
                Duration = _mediaElement.Duration;
            }
        }

        public string ErrorMessage
        {
            get
            {
                VerifyAccess();
                return _errorMessage;
            }

            private set
            {
                _errorMessage = value;
                this.RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public bool HasMediaError
        {
            get
            {
                VerifyAccess();
                return _hasMediaError;
            }

            private set
            {
                _hasMediaError = value;
                this.RaisePropertyChanged(() => HasMediaError);
                this.RaisePropertyChanged(() => IsSongLoadedAndIsValid);
            }
        }


        /// <summary>
        /// Reads the fields directly without VerifyAccess; both the HasMediaError and IsSongLoaded
        /// setters raise it.
        /// </summary>
        public bool IsSongLoadedAndIsValid => _isSongLoaded && !_hasMediaError;

        public double PeakLength
        {
            get
            {
                VerifyAccess();
                return _peakLength;
            }

            private set
            {
                _peakLength = value;
                this.RaisePropertyChanged(() => PeakLength);
            }
        }

        public ObservableCollection<AudioPeakValues> AudioPeaks
        {
            get
            {
                VerifyAccess();
                return _audioPeaks;
            }

            private set
            {
                _audioPeaks = value;
                this.RaisePropertyChanged(() => AudioPeaks);
            }
        }


        public bool IsSongLoaded
        {
            get
            {
                VerifyAccess();
                return _isSongLoaded;
            }

            set
            {
                _isSongLoaded = value;
                this.RaisePropertyChanged(() => IsSongLoaded);
                this.RaisePropertyChanged(() => IsSongLoadedAndIsValid);
                this.RaisePropertyChanged(() => CanAddCuePoints);
                this.RaisePropertyChanged(() => AddCuePointHint);
            }
        }

        public double Volume
        {
            get
            {
                VerifyAccess();
                return _volume;
            }

            set
            {
                VerifyAccess();
                _volume = value;
                // The value is passed straight to the player without clamping.
                _mediaElement.Volume = value;
                this.RaisePropertyChanged(() => Volume);
            }
        }

        public IList<SongSegment> SongSegments
        {
            get
            {
                VerifyAccess();
                return _songSegments;
            }

            set
            {
                VerifyAccess();
                _songSegments = value;
                this.RaisePropertyChanged(() => SongSegments);
            }
        }

        public TimeSpan PlaybackPosition
        {
            get
            {
                VerifyAccess();
                return _playbackPosition;
            }

            set
            {
                VerifyAccess();
                _playbackPosition = value;
                HandlePlaybackPositionChanged(value);
                this.RaisePropertyChanged(() => PlaybackPosition);
            }
        }

        public TimeSpan Duration
        {
            get
            {
                VerifyAccess();
                return _duration;
            }

            private set
            {
                _duration = value;
                this.RaisePropertyChanged(() => Duration);
            }
        }

        public TimeSpan SnapToBeatGrid(TimeSpan time, double resolution)
        {
            return _mediaElement.SnapToBeatGrid(time, resolution, 0.5);
        }

        /// <summary>
        /// Seeks the player unless the write came from UpdateMediaPosition; without this check,
        /// every 10 ms tick would seek the player to where it already is.
        /// </summary>
        private void HandlePlaybackPositionChanged(TimeSpan newValue)
        {
            if (!_internalPositionUpdate)
            {
                _mediaElement.Position = newValue;
            }
        }

        public string SongName
        {
            get
            {
                VerifyAccess();
                return _songName;
            }

            set
            {
                VerifyAccess();
                _songName = value;
                this.RaisePropertyChanged(() => SongName);
                this.RaisePropertyChanged(() => ArtistAndSongName);
                this.RaisePropertyChanged(() => IsArtistOrSongSet);
            }
        }

        public string ArtistName
        {
            get
            {
                VerifyAccess();
                return _artistName;
            }

            set
            {
                VerifyAccess();
                _artistName = value;
                this.RaisePropertyChanged(() => ArtistName);
                this.RaisePropertyChanged(() => ArtistAndSongName);
                this.RaisePropertyChanged(() => IsArtistOrSongSet);
            }
        }

        public string ArtistAndSongName
        {
            get
            {
                // The separator is added only when both parts are non-empty. "A" and "B" give "A -
                // B", an artist alone gives "A", and two nulls give an empty string because null
                // concatenates as empty.
                string dash = "";
                if (!string.IsNullOrEmpty(ArtistName) &&
                    !string.IsNullOrEmpty(SongName))
                {
                    dash = " - ";
                }

                return ArtistName + dash + SongName;
            }
        }

        public bool IsArtistOrSongSet => !string.IsNullOrEmpty(ArtistName) || !string.IsNullOrEmpty(SongName);

        public MediaState MediaState
        {
            get
            {
                VerifyAccess();
                return _mediaState;
            }

            private set
            {
                _mediaState = value;
                this.RaisePropertyChanged(() => MediaState);
            }
        }

        public string AudioFile
        {
            get
            {
                VerifyAccess();
                return _audioFile;
            }

            set
            {
                VerifyAccess();
                _audioFile = value;
                // Loading or error handling finishes before AudioFile is raised, so listeners
                // already see the new loaded and error state.
                HandleAudioFileChanged(value);
                this.RaisePropertyChanged(() => AudioFile);
            }
        }

        public string AudioFileName
        {
            get
            {
                VerifyAccess();
                return _audioFileName;
            }

            set
            {
                VerifyAccess();
                _audioFileName = value;
                this.RaisePropertyChanged(() => AudioFileName);
            }
        }

        public IList<SongEnergySegment> EnergySegments
        {
            get
            {
                VerifyAccess();
                return _energySegments;
            }

            set
            {
                VerifyAccess();
                _energySegments = value;
                // The count follows the segment list: 3 segments set it to 3, and null sets it to
                // 0.
                _numberOfCuePoints = _energySegments?.Count ?? 0;
                // The rebuild reads the current Tempo and Duration, so values set after this call
                // only affect the cue points once EnergySegments is set again.
                UpdateCuePoints();
                this.RaisePropertyChanged(() => EnergySegments);
                this.RaisePropertyChanged(() => HasEnergySegments);
                this.RaisePropertyChanged(() => CanAddCuePoints);
                this.RaisePropertyChanged(() => AddCuePointHint);
            }
        }

        public IList<SongEnergySegment> CuePoints
        {
            get
            {
                VerifyAccess();
                return _cuePoints;
            }

            set
            {
                VerifyAccess();
                _cuePoints = value;
                _numberOfCuePoints = _cuePoints?.Count ?? 0;
                this.RaisePropertyChanged(() => CuePoints);
                this.RaisePropertyChanged(() => CanAddCuePoints);
                this.RaisePropertyChanged(() => AddCuePointHint);
            }
        }

        /// <summary>
        /// Builds cue points as copies of the energy segments laid end to end, leaving the source
        /// segments unchanged. Each end is moved to the next segment's start, and the last end is
        /// stretched to Duration if it is shorter. For segments 0–10 s and 12–20 s with a Duration
        /// of 30 s, the result is 0–12 s and 12–30 s.
        /// </summary>
        private void UpdateCuePoints()
        {
            // A null tempo passes this check, because a lifted comparison with null is false; only
            // missing segments or a tempo of zero or less clear the cue points.
            if (_energySegments == null || _tempo <= 0)
            {
                _cuePoints = null;
                return;
            }

            // The first beat time is the first energy segment's start; the song-segment and zero
            // fallbacks apply only when the segment list is empty.
            var beatTimes = new List<double>();
            if (_energySegments != null && _energySegments.Count > 0)
            {
                beatTimes.Add(_energySegments[0].StartTime.TotalSeconds);
            }
            else if (_songSegments != null && _songSegments.Count > 0)
            {
                beatTimes.Add(_songSegments[0].StartTime.TotalSeconds);
            }
            else
            {
                beatTimes.Add(0);
            }

            // With a tempo, the second beat lies one beat later: at 120 BPM it is 60 / 120 = 0.5 s
            // after the first. A missing tempo is stored as 0 without raising Tempo.
            if (!_tempo.HasValue)
            {
                _tempo = 0;
            }
            else
            {
                beatTimes.Add(beatTimes[0] + 60.0d / _tempo.Value);
            }

            var grid = new BeatGrid(beatTimes);

            _cuePoints = _energySegments.Select(x => new SongEnergySegment
            {
                Energy = x.Energy,
                EndTime = x.EndTime,
                StartTime = x.StartTime
            }).ToList();

            for (int i = 0; i < _cuePoints.Count - 1; i++)
            {
                _cuePoints[i].EndTime = _cuePoints[i + 1].StartTime;
            }

            if (_cuePoints.Count > 0)
            {
                var lastCuePoint = _cuePoints[_cuePoints.Count - 1];
                // Uses Duration as it is now; while Duration is still zero, as after CloseFile,
                // the last end stays where its segment ended.
                if (lastCuePoint.EndTime < Duration)
                {
                    lastCuePoint.EndTime = Duration;
                }
            }

            // Raised here because _cuePoints is assigned directly rather than through the
            // CuePoints setter, which would also overwrite the count.
            this.RaisePropertyChanged(() => CuePoints);
        }

        public double? Tempo
        {
            get
            {
                VerifyAccess();
                return _tempo;
            }

            set
            {
                VerifyAccess();
                _tempo = value;
                this.RaisePropertyChanged(() => Tempo);
            }
        }

        public bool HasEnergySegments => _energySegments != null && _energySegments.Count > 0;

        public CamelotKey MainKey
        {
            get
            {
                VerifyAccess();
                return _mainKey;
            }

            set
            {
                VerifyAccess();
                _mainKey = value;
                this.RaisePropertyChanged(() => MainKey);
                this.RaisePropertyChanged(() => IsKeyOrEnergySet);
            }
        }

        public int? OverallEnergy
        {
            get
            {
                VerifyAccess();
                return _overallEnergy;
            }

            set
            {
                VerifyAccess();
                _overallEnergy = value;
                this.RaisePropertyChanged(() => OverallEnergy);
                this.RaisePropertyChanged(() => IsKeyOrEnergySet);
            }
        }

        /// <summary>
        /// True when an energy value exists or the key is set to something other than None; the
        /// null check covers a key that was never set.
        /// </summary>
        public bool IsKeyOrEnergySet =>
            OverallEnergy.HasValue || (MainKey != CamelotKey.None && MainKey != null);

        public bool IsSongAnalyzed
        {
            get
            {
                VerifyAccess();
                return _isSongAnalyzed;
            }

            set
            {
                VerifyAccess();
                _isSongAnalyzed = value;
                this.RaisePropertyChanged(() => IsSongAnalyzed);
                this.RaisePropertyChanged(() => CanAddCuePoints);
                this.RaisePropertyChanged(() => AddCuePointHint);
            }
        }

        public Guid? SongId
        {
            get
            {
                VerifyAccess();
                return _songId;
            }

            set
            {
                VerifyAccess();
                _songId = value;
                this.RaisePropertyChanged(() => SongId);
            }
        }

        public bool IsInvalidSong
        {
            get
            {
                VerifyAccess();
                return _isInvalidSong;
            }

            set
            {
                VerifyAccess();
                _isInvalidSong = value;
                this.RaisePropertyChanged(() => IsInvalidSong);
            }
        }

        public event EventHandler<EventArgs> NextSongRequested;
        public event EventHandler<EventArgs> PreviousSongRequested;
        public event EventHandler<EventArgs> PlaySongRequested;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns early when no file is open, so a closed player is never read. The flag is reset
        /// in finally, so a throwing read cannot leave seeking disabled.
        /// </summary>
        private void UpdateMediaPosition()
        {
            if (!_mediaElement.IsFileLoaded)
            {
                return;
            }

            try
            {
                _internalPositionUpdate = true;
                PlaybackPosition = _mediaElement.Position;
            }
            finally
            {
                _internalPositionUpdate = false;
            }
        }

        /// <summary>
        /// Always closes the previous track first, so assigning null simply unloads. Only
        /// IxleLiaException is caught here; any other exception from opening propagates, with
        /// IsSongLoaded left false by CloseFile.
        /// </summary>
        private void HandleAudioFileChanged(string audioFile)
        {
            CloseFile();
            if (audioFile == null)
            {
                return;
            }

            if (File.Exists(audioFile))
            {
                try
                {
                    Uri fileUri = new Uri(_audioFile);
                    _mediaElement.Open(fileUri);

                    StartLoadingAudioPeaks(audioFile);


                    // Marked loaded only after the open and the peak request both return without
                    // throwing.
                    IsSongLoaded = true;
                }
                catch (IxleLiaException ex)
                {
                    HasMediaError = true;
                    ErrorMessage = ex.Message;
                }
            }
            else
            {
                // IsInvalidSong picks the message, so it must be set before AudioFile for a
                // missing invalid song to get the re-analyze message.
                if (IsInvalidSong)
                {
                    SetInvalidSongError();
                }
                else
                {
                    SetFileNotFoundError();
                }
            }
        }

        private void SetInvalidSongError()
        {
            HasMediaError = true;
            ErrorMessage = "The song data is invalid. Please re-analyze this song.";
        }

        private void SetFileNotFoundError()
        {
            HasMediaError = true;
            ErrorMessage = "Audio file was not found";
        }

        void StartLoadingAudioPeaks(string audioFile)
        {
            _currentAudioPeakResult = _audioPeakReader.ReadPeaks(audioFile, NumberOfPeaksDisplayedInWaveForm);
            AudioPeaks = _currentAudioPeakResult.Peaks;
            PeakLength = _currentAudioPeakResult.PeakLength;

            // The peak length is known once the reader has the file's format, and the actual
            // duration once the last block is read.
            var result = _currentAudioPeakResult;
            _audioPeakResultCompletedSubscription = result.Completed
                .ObserveOnDispatcher()
                .Subscribe(_ => { }, exception => { /* A failed read leaves the peaks read so far. */ }, () =>
                {
                    PeakLength = result.PeakLength;
                    ApplyAccurateDuration();
                });
        }

        /// <summary>
        /// Does nothing until a peak result is present and it reports an actual duration.
        /// </summary>
        private void ApplyAccurateDuration()
        {
            if (_currentAudioPeakResult == null) return;
            if (_currentAudioPeakResult.ActualDuration.HasValue)
            {
                Duration = _currentAudioPeakResult.ActualDuration.Value;
                _hasAccurateDuration = true;
            }
        }

        /// <summary>
        /// Order matters. Stop halts the timer first, and the completion subscription is disposed
        /// before the peak read is cancelled, so its handler no longer fires for the old file. Only
        /// then are the file-related properties reset. Song metadata such as name, key and segments
        /// is left untouched.
        /// </summary>
        public void CloseFile()
        {
            Stop();
            if (_audioPeakResultCompletedSubscription != null)
            {
                _audioPeakResultCompletedSubscription.Dispose();
                _audioPeakResultCompletedSubscription = null;
            }
            if (_currentAudioPeakResult != null)
            {
                _currentAudioPeakResult.CancellationToken.Cancel();
                _currentAudioPeakResult = null;
                AudioPeaks = null;
            }
            _mediaElement.Close();
            MediaState = MediaState.Stopped;
            Duration = TimeSpan.Zero;
            _hasAccurateDuration = false;
            PlaybackPosition = TimeSpan.Zero;
            IsSongLoaded = false;
            HasMediaError = false;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Closes the player while keeping AudioFile and IsSongLoaded as they are, and Play reopens
        /// the file through EnsureMediaIsLoaded. Nothing is closed while the track is playing.
        /// </summary>
        public void TryReleaseMediaFile()
        {
            if (_mediaElement == null) return;
            VerifyAccess();
            if (MediaState == MediaState.Playing) return;
            _mediaElement.Close();
        }

        /// <summary>
        /// Moves back one second, clamped at zero: 0.4 s goes to 0, and 5 s goes to 4 s.
        /// </summary>
        public void Rewind()
        {
            VerifyAccess();
            if (PlaybackPosition - SeekInterval >= TimeSpan.Zero)
            {
                PlaybackPosition = PlaybackPosition - SeekInterval;
            }
            else
            {
                PlaybackPosition = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Moves forward one second, clamped at Duration: with a Duration of 180 s, 179.5 s goes to
        /// 180 s.
        /// </summary>
        public void FastForward()
        {
            VerifyAccess();
            if (PlaybackPosition + SeekInterval <= Duration)
            {
                PlaybackPosition = PlaybackPosition + SeekInterval;
            }
            else
            {
                PlaybackPosition = Duration;
            }
        }

        /// <summary>
        /// Any state other than Playing starts playback.
        /// </summary>
        public void TogglePlayState()
        {
            VerifyAccess();
            if (MediaState == MediaState.Playing)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        /// <summary>
        /// MediaState reports Stopped after a pause as well; the final position read makes
        /// PlaybackPosition match the point where playback halted.
        /// </summary>
        public void Pause()
        {
            VerifyAccess();
            _mediaElement.Pause();
            MediaState = MediaState.Stopped;
            _positionUpdateTimer.Stop();
            UpdateMediaPosition();
        }

        /// <summary>
        /// Does the same steps as Pause but calls the player's Stop; the player's stop event also
        /// lands here through HandleMediaEnded.
        /// </summary>
        public void Stop()
        {
            VerifyAccess();
            _mediaElement.Stop();
            MediaState = MediaState.Stopped;
            _positionUpdateTimer.Stop();
            UpdateMediaPosition();
        }

        /// <summary>
        /// A released file is reopened first, and the message is published on every call, including
        /// resumes after a pause.
        /// </summary>
        public void Play()
        {
            VerifyAccess();
            EnsureMediaIsLoaded();
            _mediaElement.Play();
            MediaState = MediaState.Playing;
            _positionUpdateTimer.Start();

            _messenger.Publish(new TrackOpenedInAudioPlayerMessage());
        }

        /// <summary>
        /// Restoring the stored position goes through the PlaybackPosition setter, which seeks the
        /// reopened player because the internal flag is false here. A missing file sets the
        /// not-found error and clears IsSongLoaded.
        /// </summary>
        private void EnsureMediaIsLoaded()
        {
            if (_mediaElement.IsFileLoaded)
            {
                return;
            }

            if (File.Exists(_audioFile))
            {
                _mediaElement.Open(new Uri(_audioFile));
                PlaybackPosition = _playbackPosition;
            }
            else
            {
                SetFileNotFoundError();
                IsSongLoaded = false;
            }
        }

        protected void RaisePropertyChanged<TResult>(System.Linq.Expressions.Expression<Func<TResult>> propertyExpression)
        {
            // Turns the lambda into a property name through SymbolExtensions and raises the event
            // with that name.
            RaisePropertyChanged(new PropertyChangedEventArgs(SymbolExtensions.GetPropertySymbol(propertyExpression)));
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // cannot make it null between the check and the invoke.
            var handler = PropertyChanged;
            handler?.Invoke(this, e);
        }

        protected void OnNextSongRequested()
        {
            NextSongRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPreviousSongRequested()
        {
            PreviousSongRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPlaySongRequested()
        {
            PlaySongRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The Notify methods check the thread and then raise their event; the protected On methods
        /// raise without that check.
        /// </summary>
        public void NotifyPreviousSongRequested()
        {
            VerifyAccess();
            OnPreviousSongRequested();
        }

        public void NotifyNextSongRequested()
        {
            VerifyAccess();
            OnNextSongRequested();
        }

        public void NotifyPlayRequested()
        {
            VerifyAccess();
            OnPlaySongRequested();
            // Raises MediaState without changing it, so bindings re-read the current state after
            // the request.
            RaisePropertyChanged(() => MediaState);
        }
    }
}
