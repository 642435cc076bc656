using Autofac;
using Danceability.AudioEngine;
using IxleLia.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using IxleLia.Services;
using System.Collections.Generic;
using IxleLia.Data;
using System.Threading;
using IxleLia.Domain;

namespace IxleLia.Audio
{
    /// <summary>
    /// Wraps the preparation deck as a media player whose seeks and plays are deferred until enough
    /// of the file is buffered. Members call VerifyAccess, so they must run on the thread that
    /// created the instance.
    /// </summary>
    public class FlowAudioPlayer : DispatcherObject, IDisposable
    {
        double _loadingProgress;
        bool _pendingPlay;
        TimeSpan? _pendingSeek;
        bool _isOpen;
        bool _endOfFileSent;
        double _volume = 0.5;
        /// <summary>
        /// Polls load progress every 20 ms while loading and stops itself once progress reaches 1.
        /// </summary>
        DispatcherTimer _loadingProgressTimer = new DispatcherTimer();
        /// <summary>
        /// Polls for end of file every 20 ms while playing, with forceNotify set so a stop at
        /// position zero is also reported.
        /// </summary>
        DispatcherTimer _endOfFileTimer = new DispatcherTimer();

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowAudioPlayer"/> class.
        /// </summary>
        public FlowAudioPlayer()
        {
            _loadingProgressTimer.Tick += delegate { UpdateLoadingProgress(); };
            _loadingProgressTimer.Interval = TimeSpan.FromMilliseconds(20);
            _endOfFileTimer.Tick += delegate { CheckForEndOfFile(forceNotify: true); };
            _endOfFileTimer.Interval = TimeSpan.FromMilliseconds(20);
            // Applies the default volume of 0.5 to the engine before any file is opened.
            Core.PreparationDeck.Volume = _volume;
            PreparationDeck.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the Instance control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reacts only to MediaState changes; other property changes are ignored.
            if (e.PropertyName == "MediaState")
                CheckForEndOfFile();
        }

        #region MediaOpen
        /// <summary>
        /// Occurs when the media has finished opening.
        /// </summary>
        public event EventHandler<EventArgs> MediaOpened;
        #endregion

        #region MediaEnded
        /// <summary>
        /// Occurs when the media has ended playing.
        /// </summary>
        public event EventHandler<EventArgs> MediaStopped;
        #endregion

        #region MediaFailed
        /// <summary>
        /// Occurs when there was an error loading the media.
        /// </summary>
        public event EventHandler<MediaFailedEventArgs> MediaFailed;
        #endregion

        /// <summary>
        /// Gets the media duration.
        /// </summary>
        /// <value>
        /// The media duration.
        /// </value>
        public TimeSpan Duration
        {
            get
            {
                this.VerifyAccess();
                return TimeSpanHelper.GetPreciseTimeSpanFromSeconds(Core.PreparationDeck.Duration);
            }
        }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public TimeSpan Position
        {
            get
            {
                this.VerifyAccess();
                // While a seek is pending, the requested position is reported instead of the
                // engine position, so the UI does not jump back.
                return _pendingSeek ?? TimeSpanHelper.GetPreciseTimeSpanFromSeconds(Core.PreparationDeck.GetTimeAtDevicePlaybackTime(Core.PreparationDeck.AudioDevicePlaybackTime));
            }

            set
            {
                this.VerifyAccess();
                // Don't actually seek until the file has been opened.
                if (!IsFileLoaded)
                    return;

                // Clamp to the range of the file. Note that this logic doesn't take into account the possibility that we haven't buffered the entire stream,
                // so it's possible the user could seek too far and then wait for rather a lot longer.
                TimeSpan seekTime = TimeSpan.FromTicks(Math.Min(Math.Max(value.Ticks, 0), this.Duration.Ticks));

                // Save this as a pending seek. We will seek to this position if it's valid.
                _pendingSeek = seekTime;
                // Seeks at once only if that point is buffered; otherwise UpdateLoadingProgress or
                // Play performs it later.
                if (HasLoadedEnough(_pendingSeek.Value))
                {
                    Core.PreparationDeck.Seek(_pendingSeek.Value.TotalSeconds);
                    _pendingSeek = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the media player's volume.
        /// </summary>
        /// <value>The volume.</value>
        public double Volume
        {
            get
            {
                this.VerifyAccess();
                // Reports 0 when no file is loaded, even though the stored volume is kept for the
                // next file.
                return IsFileLoaded ? _volume : 0;
            }

            set
            {
                this.VerifyAccess();
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value", "value must be between 0 and 1");

                _volume = value;
                this.SetVolumeCore();
            }
        }

        void SetVolumeCore()
        {
            // Set the volume on the preparation deck.
            Core.PreparationDeck.Volume = _volume;
        }

        /// <summary>
        /// Gets a value indicating whether a file is currently loaded.
        /// </summary>
        public bool IsFileLoaded
        {
            // A file counts as loaded only while the deck's file name is non-empty; Close unloads
            // the deck to clear it.
            get { return Core.PreparationDeck.FileName.Length > 0; }
        }

        /// <summary>
        /// Rounds a time onto the beat grid in steps of resolution beats. With resolution 0.25 and
        /// round 0.5, 10.6 beats becomes floor(42.4 + 0.5) * 0.25 = 10.5 beats. A round of 0 always
        /// snaps down.
        /// </summary>
        public TimeSpan SnapToBeatGrid(TimeSpan time, double resolution, double round = 0.5)
        {
            double beats = Core.PreparationDeck.ConvertSecondsToBeats(time.TotalSeconds);
            beats = Math.Floor(beats / resolution + round) * resolution;

            return TimeSpanHelper.GetPreciseTimeSpanFromSeconds(Core.PreparationDeck.ConvertBeatsToSeconds(beats));
        }

        /// <summary>
        /// Opens the media file at the specified URI.
        /// </summary>
        /// <param name="uri">The URI of the file.</param>
        public void Open(Uri uri)
        {
            this.VerifyAccess();
            // Closing first resets pending state, the timers and the end-of-file flag from the
            // previous file.
            this.Close();

            if (!uri.IsAbsoluteUri)
                throw new ArgumentException("Invalid Uri. You must supply an absolute Uri.");

            Core.CurrentOutputDevice = Core.OutputDevices.FirstOrDefault();
            _loadingProgress = 0;

            // An empty local path leaves the player closed without reporting an error.
            if (uri.LocalPath.Length == 0)
                return;

            var collMgr = ((App)System.Windows.Application.Current).Container.Resolve<ICollectionManager>();
            var songUID = collMgr.FindSongByFileName(uri.LocalPath);

            SongStructure structure = null;
            if (songUID != null) { structure = collMgr.GetSongStructure(songUID.Value); }

            Song song = null; 
            if (songUID != null) { song = collMgr.GetSong(songUID.Value, false); }

            // Without a stored structure or a positive tempo, the file opens with no downbeats and
            // tempo 0.
            if (structure == null || song.Tempo == null || song.Tempo <= 0)
            {
                PreparationDeck.Instance.Open(uri.LocalPath, null, 0, 0);
            }
            else
            {
                List<Double> downBeats = new List<Double>();

                // The first downbeat is the start of the first energy segment, then the first key
                // segment, and otherwise 0 seconds.
                if (structure.EnergySegments != null && structure.EnergySegments.Count > 0)
                    downBeats.Add(structure.EnergySegments[0].StartTime.TotalSeconds);
                else if (structure.KeySegments != null && structure.KeySegments.Count > 0)
                    downBeats.Add(structure.KeySegments[0].StartTime.TotalSeconds);
                else
                    downBeats.Add(0);

                // The second downbeat is one beat later. At 120 BPM and a first downbeat at 0.4 s,
                // it falls at 0.4 + 60/120 = 0.9 s.
                if (song.Tempo != null)
                    downBeats.Add(downBeats[0] + 60 / song.Tempo.Value);

                PreparationDeck.Instance.Open(uri.LocalPath, downBeats, song.Tempo ?? 0, 0);
            }

            _loadingProgressTimer.Start();
            _endOfFileTimer.Stop();

            // Wait here for a max of 5 seconds in case the file has not loaded yet.
            DateTime maxWaitTime = DateTime.Now + TimeSpan.FromSeconds(5);

            while (Core.PreparationDeck.LoadProgress <= 0)
            {
                Thread.Sleep(10);
                if (DateTime.Now >= maxWaitTime)
                    break;
            }

            // Runs one update straight away so MediaOpened or MediaFailed can fire without waiting
            // for the first timer tick.
            this.UpdateLoadingProgress();
        }

        /// <summary>
        /// Plays the media.
        /// </summary>
        public void Play()
        {
            this.VerifyAccess();

            if (!IsFileLoaded)
                return;

            // Play is ignored when the engine is already playing, so the end-of-file flag is not
            // reset.
            if (Core.PreparationDeck.Play)
                return;

            // If we had a pending seek, and we've buffered sufficient playback to play, then seek now.
            if (_pendingSeek != null && HasLoadedEnough(_pendingSeek.Value))
            {
                PreparationDeck.Instance.Seek(_pendingSeek.Value.TotalSeconds);
                _pendingSeek = null;
            }

            // If we still haven't updated, or we haven't loaded sufficient playback (e.g. because of the pending seek), then
            // set pending play.
            if (_pendingSeek != null || !HasLoadedEnough(PreparationDeck.Instance.Position))
                _pendingPlay = true;
            else
            {
                PreparationDeck.Instance.Play();
                _endOfFileTimer.Start();
                // Cleared after starting so the next end of file is reported once.
                _endOfFileSent = false;
            }
        }

        /// <summary>
        /// Checks if we've loaded enough of the file to start playing at the specified seekTime.
        /// Both playing and seeking our limited entirely by what we've buffered.
        /// </summary>
        /// <param name="seekTime">The seek time.</param>
        /// <returns></returns>
        bool HasLoadedEnough(TimeSpan seekTime)
        {
            // If we can't play yet, return false.
            if (!PreparationDeck.Instance.CanPlay)
                return false;

            // Duration is in seconds.
            double duration = Core.PreparationDeck.Duration;

            // If we've loaded the entire file, return true if the duration is greater than 0. Note this duplicates the
            // IsReadyToPlay check and is here for performance.
            if (_loadingProgress >= 1)
                return duration > 0;

            // If the duration is still 0, return false, as we have no buffered playback time.
            if (duration <= 0)
                return false;

            // This is a simplified model based on assuming constant bit rate, and no compression. The addition of 1 second
            // is so that we don't end up just starting and stopping.
            double loadedEnough = _loadingProgress * duration;
            // Assumes load progress maps linearly onto duration and requires one second of margin.
            // At 40% of a 300 s file, 120 s is loaded, so seeking to 119 s is allowed but 119.5 s
            // is not.
            return seekTime.TotalSeconds + 1 <= loadedEnough;
        }

        /// <summary>
        /// Pauses the media.
        /// </summary>
        public void Pause()
        {
            this.VerifyAccess();
            PreparationDeck.Instance.Pause();
            _pendingPlay = false;
            _endOfFileTimer.Stop();
        }

        /// <summary>
        /// Stops the media.
        /// </summary>
        public void Stop()
        {
            // Pause the media first, then return to the start.
            this.Pause();

            // Seek to the start of the file.
            this.Position = TimeSpan.Zero;
        }

        void UpdateLoadingProgress()
        {
            double loadingProgress = Core.PreparationDeck.LoadProgress;
            bool isReady = loadingProgress > 0;
            // Load progress above zero with a non-positive duration is treated as a failed open.
            bool isFailure = loadingProgress > 0 && Core.PreparationDeck.Duration <= 0;

            // The _isOpen flag makes MediaOpened or MediaFailed fire only once per Open.
            if (isReady && !_isOpen)
            {
                _isOpen = true;

                if (!isFailure)
                    OnMediaOpened();

                if (isFailure)
                    OnMediaFailed(new MediaFailedEventArgs(new Exception("")));
            }

            // If we're not ready to play, set loading progress to 0, as LoadProgress may have thought we read
            // some data, but we won't actually have been able to play yet.
            if (!Core.PreparationDeck.IsReadyToPlay && loadingProgress < 1)
                loadingProgress = 0;

            _loadingProgress = loadingProgress;

            // Check our pending seek.
            if (_pendingSeek != null && this.HasLoadedEnough(_pendingSeek.Value))
            {
                Core.PreparationDeck.Seek(_pendingSeek.Value.TotalSeconds);
                _pendingSeek = null;
            }

            // Check for pending play.
            if (_pendingPlay && _pendingSeek == null && HasLoadedEnough(Core.PreparationDeck.Time))
            {
                PreparationDeck.Instance.Play();
                _pendingPlay = false;
                _endOfFileTimer.Start();
                _endOfFileSent = false;
            }

            // Check if loading has completed.
            if (loadingProgress >= 1)
                _loadingProgressTimer.Stop();
        }

        void CheckForEndOfFile(bool forceNotify = false)
        {
            // Check if we've already raised this event.
            if (_endOfFileSent)
                return;

            var core = Core.PreparationDeck;

            bool reachedEnd = this.IsFileLoaded && core.Time.TotalSeconds >= core.Duration;
            // A deck that is stopped at position zero, for example after Stop, counts as ended
            // only when forceNotify is set.
            bool isStopped = this.IsFileLoaded && core.Time.TotalSeconds == 0 && PreparationDeck.Instance.MediaState == MediaState.Stopped;

            // Without forceNotify, the event fires only while the engine is playing and the time
            // has reached the duration.
            bool hasEnded = core.Play & reachedEnd;
            bool notify = forceNotify && (reachedEnd || isStopped);

            if (hasEnded || notify)
            {
                // Save that we already sent this so we don't send multiple times in a row.
                _endOfFileSent = true;

                OnMediaStopped();
            }
        }

        protected void OnMediaStopped()
        {
            var stopped = MediaStopped;
            if (stopped != null)
                stopped(this, EventArgs.Empty);
        }

        public void Close()
        {
            this.VerifyAccess();

            // Stop seeks to zero, which is skipped if no file is loaded.
            this.Stop();

            _loadingProgressTimer.Stop();
            _loadingProgress = 0;

            // Unloading clears the engine's file name, which makes IsFileLoaded false.
            PreparationDeck.Instance.Unload();

            _isOpen = false;
            _endOfFileSent = false;
        }

        protected void OnMediaFailed(MediaFailedEventArgs e)
        {
            var mediaFailed = MediaFailed;
            if (mediaFailed != null)
                mediaFailed(this, e);
        }

        protected void OnMediaOpened()
        {
            var opened = MediaOpened;
            if (opened != null)
                opened(this, EventArgs.Empty);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            PreparationDeck.Instance.PropertyChanged -= Instance_PropertyChanged;
            this.Close();
        }
        #endregion
    }
}
