using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Helpers;
using IxleLia.UI;
using Danceability.AudioEngine;
using System.Windows.Media;

namespace IxleLia.Audio
{
    public class Deck : NotifyingObject
    {
        #region Public Events
        public event EventHandler<EventArgs> WaveformLoaded;
        protected virtual void OnWaveformLoaded()
        {
            var handler = WaveformLoaded;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> DeckLoaded;
        protected virtual void OnDeckLoaded()
        {
            var handler = DeckLoaded;
            if (handler != null) handler(this, EventArgs.Empty);
        }


        public event EventHandler<EventArgs> DeckUnloaded;
        protected virtual void OnDeckUnloaded()
        {
            var handler = DeckUnloaded;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        #endregion

        private IxleLia.Data.CamelotKey _mainKey;
        private IxleLia.Domain.SongStructure _songStructure;
        private double _gain;
        private int _frameUpdatePeriod;
        private int _framesUntilNextUpdate;
        private double _renderDelayCompensation = 1.0 / 30.0;
        private double _volume;

        #region Public Properties & Fields



        public static readonly string SnappedPositionPropertyName = SymbolExtensions.GetPropertySymbol<Deck, TimeSpan>(d => d.SnappedPosition);
        public static readonly string IsFileLoadedPropertyName = SymbolExtensions.GetPropertySymbol<Deck, bool>(d => d.IsFileLoaded);
        public static readonly string PositionPropertyName = SymbolExtensions.GetPropertySymbol<Deck, TimeSpan>(d => d.Position);
        public static readonly string LoadProgressPropertyName = SymbolExtensions.GetPropertySymbol<Deck, double>(d => d.LoadProgress);
        public static readonly string FileNamePropertyName = SymbolExtensions.GetPropertySymbol<Deck, string>(d => d.FileName);
        public static readonly string SongNamePropertyName = SymbolExtensions.GetPropertySymbol<Deck, string>(d => d.SongName);
        public static readonly string AlbumNamePropertyName = SymbolExtensions.GetPropertySymbol<Deck, string>(d => d.AlbumName);
        public static readonly string OverallEnergyPropertyName = SymbolExtensions.GetPropertySymbol<Deck, int>(d => d.OverallEnergy);
        public static readonly string TimeLeftPropertyName = SymbolExtensions.GetPropertySymbol<Deck, TimeSpan>(d => d.TimeLeft);
        public static readonly string DurationPropertyName = SymbolExtensions.GetPropertySymbol<Deck, TimeSpan>(d => d.Duration);
        public static readonly string IsPlayingPropertyName = SymbolExtensions.GetPropertySymbol<Deck, bool>(d => d.IsPlaying);
        public static readonly string IsAnalyzingWaveformPropertyName = SymbolExtensions.GetPropertySymbol<Deck, bool>(d => d.IsAnalyzingWaveform);
        public static readonly string WaveAnalysisProgressPropertyName = SymbolExtensions.GetPropertySymbol<Deck, double>(d => d.WaveAnalysisProgress);
        public static readonly string HasMediaErrorPropertyName = SymbolExtensions.GetPropertySymbol<Deck, bool>(d => d.HasMediaError);

        private TimeSpan _currentRenderingTime;
        public TimeSpan CurrentRenderingTime
        {
            get { return _currentRenderingTime; }
        }

	public double GetTimeAtDevicePlaybackTime(double outputTime)
	{
		return _coreDeck.GetTimeAtDevicePlaybackTime(outputTime);
	}

	public double PredictTimeAtDevicePlaybackTime(double outputTime)
	{
		return _coreDeck.PredictTimeAtDevicePlaybackTime(outputTime);
	}

        private void SetUpdatePeriod(int period)
        {
            // Unchanged period needs no re-subscription or rescheduling.
            if (_frameUpdatePeriod == period)
                return;

            // A period of 0 does not unsubscribe here; OnFrameUpdate removes the handler after its
            // next update, once it sees the zeroed period.
            if (period >= 1)
            {
                // Remove before adding so the handler is never attached twice when the period
                // changes while already running.
                CompositionTargetEx.FrameUpdating -= OnFrameUpdate;
                CompositionTargetEx.FrameUpdating += OnFrameUpdate;

                // Schedules the first update after one frame has passed so we wait
                // till the time offset has accurately stabilized before updating the position.
                if (_framesUntilNextUpdate <= 0)
                    _framesUntilNextUpdate = 1;
                // Shortening the period pulls the pending countdown forward by the difference, but
                // never below one frame. Going from 4 to 1 with 3 frames pending leaves max(3+1-4,
                // 1) = 1.
                if (period < _frameUpdatePeriod)
                    _framesUntilNextUpdate = Math.Max(_framesUntilNextUpdate + period - _frameUpdatePeriod, 1);
            }

            _frameUpdatePeriod = period;
        }


        private void OnFrameUpdate(object sender, RenderingEventArgs args)
        {
            // A countdown of zero means the timer is disarmed; ignore stray frames.
            if (_framesUntilNextUpdate <= 0)
                return;

            // Update position tracking information.
            UpdateTimeOffset(args.RenderingTime);

            // Schedule the next update.
            _framesUntilNextUpdate -= 1;
            if (_framesUntilNextUpdate > 0)
                return;

            // Update the Position property.
            _currentRenderingTime = args.RenderingTime;
            this.Update();

            // Re-arm the timer.
            if (_frameUpdatePeriod <= 0)
            {
                CompositionTargetEx.FrameUpdating -= OnFrameUpdate;
                _framesUntilNextUpdate = 0;
            }
            else
            {
                // Reload the countdown so Update runs once every _frameUpdatePeriod frames.
                _framesUntilNextUpdate = _frameUpdatePeriod;
            }
        }

        /// <summary>
        /// Starts huge so the first comparison gives a difference far above 0.1 s, which forces an
        /// immediate snap of the offset instead of a slow drift from zero.
        /// </summary>
        private double _timeOffset = 1e+19;
        private void UpdateTimeOffset(TimeSpan updateTime)
        {
            // Audio device time moved into the render clock's frame by the running offset.
            var audioTime = AudioDevicePlaybackTime + _timeOffset;
            var renderTime = updateTime.TotalSeconds;

            // Check for different deck time sources getting out of sync.
            // A time slip can occur if the presentation clock was out of sync with the
            // audio engine by enough to compromise perfect loop synchronization or the
            // waveform playhead rendering.
            // If the difference between the times is outside the audible limits for slip,
            // then adjust the time offset so normal updating will get the clocks back into sync.
            // If the difference between the times is greater than the maximum perceivable slip amount,
            // then go ahead and make big adjustments to the time offset to get the clocks right.

            double halfTime = 10;
            // Positive when the audio clock, shifted by the offset, runs ahead of the render
            // clock.
            double timeDiff = (audioTime - renderTime);

            // Above 60 ms the slip is audible, so converge twice as fast.
            if (Math.Abs(timeDiff) > 0.06)
                halfTime = 5;

            // Above 100 ms smoothing would take too long, so snap the offset in one step.
            if (Math.Abs(timeDiff) > 1.0 / 10)
                halfTime = 0;

            // Move the time offset to match.
            _timeOffset = LerpOverTime(_timeOffset, _timeOffset - timeDiff, halfTime, 1.0 / 60);
        }

        private double LerpOverTime(double from, double to, double halfTime, double timeStep, double overshoot = 0)
        {
            // A half-life of zero or less means jump straight to the target with no smoothing.
            if (halfTime <= 0)
                return to;

            // Exponential smoothing toward the target with the given half-life. With timeStep 1/60
            // and halfTime 10, b = 1 - 2^(-0.00167) ≈ 0.00116, so each frame closes about 0.1% of
            // the gap; with halfTime 5 about 0.23%.
            double b = 1 - Math.Pow(2.0, -timeStep / halfTime);
            double value = from + ((to + overshoot * (from < to ? 1 : -1)) - from) * b;

            // Clamp so the result never passes the target, even when overshoot is non-zero.
            if (from < to)
                value = Math.Min(value, to);
            if (from >= to)
                value = Math.Max(value, to);

            return value;
        }

        #endregion
        #region Constructor

        public Deck(BasicDeck coreDeck)
        {
            _coreDeck = coreDeck;
	    _coreDeck.SetExternalWaveformRenderer(CLR.CuePointAnalysis.GetExternalWaveformRenderer());

        }

        #endregion
        #region Core deck wrappers


        protected BasicDeck CoreDeck
        {
            get { return _coreDeck; }
        }

        /// <summary>
        /// Returns the current song duration. The Duration is not the Current Position. If the file is not loaded yet will return a duration of 0
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // Zero while unloaded or in error, even if _duration still holds an earlier value.
                if (!IsFileLoaded)
                    return TimeSpan.Zero;
                return _duration;
            }
        }

        /// <summary>This is the end of the file</summary>
        public TimeSpan LogicalEnd
        {
            get
            {
                if (IsFileLoaded)
                    return TimeSpanHelper.GetPreciseTimeSpanFromSeconds(Duration.TotalSeconds);
                return TimeSpan.Zero;
            }
        }

        public bool IsFileLoaded
        {
            // Counts as loaded while still Loading, so Play is accepted before the engine is
            // ready. A media error always overrides the state.
            get { return (DeckState == DeckState.Loading || DeckState == DeckState.Loaded) && this.HasMediaError == false; }
        }

        public string FileName
        {
            get { return _coreDeck.FileName; }
        }

        public TimeSpan SnappedPosition
        {
            get
            {
                // Gives zero whenever the deck is stopped, not the paused position.
                if (IsPlaying == false)
                    return TimeSpan.Zero;
                return _coreDeck.GetSnappedTime(_coreDeck.Time);
            }
        }

        public bool CanPlay
        {
            get { return _coreDeck.IsReadyToPlay; }
        }

        public bool IsPlaying
        {
            get { return _coreDeck.Play; }
        }

        public MediaState MediaState
        {
            get
            {
                if (IsPlaying == false)
                    return MediaState.Stopped;

                return MediaState.Playing;
            }
        }

        /// <summary>
        /// Gets or sets the current position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public TimeSpan Position
        {
            get { return this._coreDeck.Time; }
            set { this.Seek(value); }
        }

        public bool IsStem
        {
            get
            {
                // Stem information only exists on a PlayDeck that has finished loading; otherwise
                // it is reported as not a stem file.
                return _coreDeck.IsReadyToPlay == true
                    && _coreDeck is PlayDeck
                    && ((PlayDeck)_coreDeck).IsStemsFile;
            }
        }

        public IEnumerable<string> StemNames
        {
            get
            {
                if (_coreDeck.IsReadyToPlay == true && _coreDeck is PlayDeck)
                {
                    return ((PlayDeck)_coreDeck).StemsNames;
                }
                else
                    return new List<string>();

            }
        }


        public void SeekForCueing(TimeSpan time)
        {
            SeekForCueing(time.TotalSeconds);
        }

        public void SeekForSegmentMixing(TimeSpan time)
        {
            SeekForSegmentMixing(time.TotalSeconds);
        }

        /// <summary>
        /// Seeks the specified time.
        /// </summary>
        /// <param name="time">The time in TimeSpan</param>
        public void Seek(TimeSpan time)
        {
            Seek(time.TotalSeconds);
        }

        /// <summary>
        /// Used by the mouse, or outside to set a time.
        /// </summary>
        /// <param name="time">The time.</param>
        public void SeekForCueing(double time)
        {
            _coreDeck.SeekForCueing(time);
            RaisePropertyChanged(PositionPropertyName);
            RaisePropertyChanged(TimeLeftPropertyName);
        }

        /// <summary>
        /// Used by the mouse, or outside to set a time.
        /// </summary>
        /// <param name="time">The time.</param>
        public void SeekForSegmentMixing(double time)
        {
            _coreDeck.SeekForSegmentMixing(time);
            RaisePropertyChanged(PositionPropertyName);
            RaisePropertyChanged(TimeLeftPropertyName);
        }
        /// <summary>
        /// Used by the playing, time is tight.
        /// </summary>
        /// <param name="time">The time.</param>
        public void Seek(double time)
        {

            _coreDeck.Seek(time);
            RaisePropertyChanged(PositionPropertyName);
            RaisePropertyChanged(TimeLeftPropertyName);
        }

        /// <summary>
        /// Gets the predicted position at next rendered frame.
        /// </summary>
        /// <value>
        /// The position at next rendered frame.
        /// </value>
        public TimeSpan PositionAtNextRenderedFrame
        {
            get
            {
                // Render time converted back to audio device time by removing the offset learned
                // in UpdateTimeOffset.
                double renderTime = _currentRenderingTime.TotalSeconds - _timeOffset;
                // Extrapolate the position to the next rendered frame from the previous rendered frame.
                renderTime += _renderDelayCompensation;
                return TimeSpanHelper.GetPreciseTimeSpanFromSeconds(_coreDeck.PredictTimeAtDevicePlaybackTime(renderTime));
            }
        }

        public bool IsAnalyzingWaveform
        {
            get { return _coreDeck.IsAnalyzingWaveform; }
        }

        #endregion

        #region File and Play Operations

        public void Close()
        {
            _coreDeck.Play = false;
        }

        /// <summary>
        /// unloads the pool asset.
        /// </summary>
        public virtual void Unload()
        {
            _coreDeck.Play = false;
            _coreDeck.SetFile(string.Empty, null, 0, 0);
            _coreDeck.FileName = string.Empty;

            _coreDeck.SeekForCueing(0);

            _deckState = DeckState.Empty;

            _songName = null;
            _artist = null;
            _beats = null;
            _songStructure = null;

            _duration = TimeSpan.Zero;

            RaisePropertyChanged(() => IsPlaying);
            RaisePropertyChanged(() => MediaState);
            RaisePropertyChanged(() => Position);
            RaisePropertyChanged(() => FileName);
            RaisePropertyChanged(() => SongName);
            RaisePropertyChanged(() => Artist);

            RaisePropertyChanged(() => Duration);
            RaisePropertyChanged(() => LogicalEnd);

            RaisePropertyChanged(() => DeckState);
            RaisePropertyChanged(() => IsFileLoaded);


            OnDeckUnloaded();
        }

        public virtual void Open(string filePath, List<double> beats, double tempo, double duration)
        {
            // Stops current playback first, so the new file never starts playing straight from the
            // old state.
            Close();
            OpenInternal(filePath, beats, tempo, duration);
        }

        private void OpenInternal(string path, List<double> beats, double tempo, double duration)
        {
            // A missing file sets the error and returns early, leaving the deck state and earlier
            // file as they were.
            if (File.Exists(path) == false)
            {
                SetFileNotFoundError();
                return;
            }

            // Clears any earlier error before loading, since IsFileLoaded is false whenever
            // HasMediaError is set.
            ErrorMessage = "";
            HasMediaError = false;

            _duration = TimeSpanHelper.GetPreciseTimeSpanFromSeconds(duration);
            _coreDeck.Play = false;

            // Set the file on the engine
            if (beats != null && beats.Count() >= 2)
            {
                var cuePointData = Core.DetectLikelyCuePoints(3, path, beats, tempo, beats[0], null, 8, false, true, null);
                _coreDeck.SetFile(path, beats, tempo, duration, cuePointData);
            }
            else
                _coreDeck.SetFile(path, beats, tempo, duration);

            _deckState = DeckState.Loading;

            // Starts frame polling so Update can track loading progress and the switch to Loaded.
            SetUpdatePeriod(1);
            RaisePropertyChanged(() => IsPlaying);

            RaisePropertyChanged(() => Position);
            RaisePropertyChanged(() => SnappedPosition);

            RaisePropertyChanged(() => FileName);
            RaisePropertyChanged(() => IsFileLoaded);
            RaisePropertyChanged(() => MediaState);
            RaisePropertyChanged(() => CanPlay);
            RaisePropertyChanged(() => Duration);
            RaisePropertyChanged(() => LogicalEnd);

            RaisePropertyChanged(TimeLeftPropertyName);
            RaisePropertyChanged(WaveAnalysisProgressPropertyName);
            RaisePropertyChanged(IsAnalyzingWaveformPropertyName);


        }

        public void Pause()
        {
            _coreDeck.Play = false;
            RaisePropertyChanged(() => IsPlaying);
            RaisePropertyChanged(() => MediaState);
        }

        /// <summary>
        /// Unlike Pause, this also rewinds to 0 and raises position and time left through Seek.
        /// </summary>
        public void Stop()
        {
            _coreDeck.Play = false;
            RaisePropertyChanged(() => IsPlaying);
            RaisePropertyChanged(() => MediaState);

            // Position in zero
            Seek(0);
        }

        /// <summary>
        /// Stops frame polling once loading is done, analysis has finished and playback is stopped.
        /// Play and Open restart it with a period of 1.
        /// </summary>
        private void EvaluateStopTimer()
        {
            // The deck doesn't need to update after its done analyzing or if
            // its not playing back.
            if ((DeckState == DeckState.Loaded && IsAnalyzingWaveform == false && IsPlaying == false)
                || DeckState == DeckState.Empty)
                SetUpdatePeriod(0);
        }

        /// <summary>
        /// Called from the frame handler. While loading it polls progress, duration and readiness;
        /// while playing it pushes position changes to bindings.
        /// </summary>
        private void Update()
        {
            if (this.DeckState == DeckState.Loaded && IsPlaying == true)
            {
                this.RaisePropertyChanged(SnappedPositionPropertyName);
                this.RaisePropertyChanged(PositionPropertyName);
                RaisePropertyChanged(TimeLeftPropertyName);

                var buffPlayDeck = _coreDeck as PlayDeck;
                var isLoop = false;

                if (buffPlayDeck != null)
                {
                    isLoop = buffPlayDeck.LoopEnable;
                }

                // When the deck is playing and it is not in a loop and the position
                // is at the end of the song, it should be time to stop audio the time to 0.
                // the deck itself knows nothing about stopping and has played to the very
                // end of the file.
                if (Position >= Duration && !isLoop)
                    Stop();
            }
            else if (this.DeckState == DeckState.Loading)
            {
                this.RaisePropertyChanged(LoadProgressPropertyName);

                // Poll the duration from the engine while we are waiting for the file to load.
                TimeSpan updateDuration = TimeSpanHelper.GetPreciseTimeSpanFromSeconds(_coreDeck.Duration);
                if (updateDuration != _duration)
                {
                    _duration = updateDuration;
                    RaisePropertyChanged(TimeLeftPropertyName);
                    RaisePropertyChanged(() => Duration);
                    RaisePropertyChanged(() => LogicalEnd);
                }

                // Check if the engine has finished loading the deck.
                if (_coreDeck.IsReadyToPlay == true)
                {
                    _deckState = DeckState.Loaded;
                    RaisePropertyChanged(() => CanPlay);
                    RaisePropertyChanged(() => DeckState);
                    OnDeckLoaded();
                }
            }

            // Update the waveform.
            if (IsAnalyzingWaveform == true)
            {
                this.RaisePropertyChanged(WaveAnalysisProgressPropertyName);
            }
            else if (this.DeckState == DeckState.Loaded && IsPlaying == false)
            {
                this.RaisePropertyChanged(WaveAnalysisProgressPropertyName);
                this.RaisePropertyChanged(IsAnalyzingWaveformPropertyName);
            }

            EvaluateStopTimer();
        }

        public void Play()
        {
            // Ignored while empty or after a media error; see IsFileLoaded for why Loading counts.
            if (IsFileLoaded == false)
                return;

            _coreDeck.Play = true;
            // Restart polling, since EvaluateStopTimer may have stopped it after an earlier pause.
            SetUpdatePeriod(1);
            RaisePropertyChanged(() => IsPlaying);
            RaisePropertyChanged(() => MediaState);
        }

        public void TogglePlayState()
        {
            if (IsPlaying)
                Pause();
            else
                Play();
        }

        #endregion


        public double LoadProgress
        {
            get { return _coreDeck.LoadProgress; }
        }

        public double WaveAnalysisProgress
        {
            get { return 0.5; }
        }

        public double Tempo
        {
            get { return _coreDeck.InputTempo; }
        }



        /// <summary>
        /// Converts an amount of beats to seconds. Does not factor any time offset.
        /// </summary>
        /// <param name="beats"></param>
        /// <returns></returns>
        public double BeatsToSeconds(double beats)
        {
            // Tempos under 1 BPM count as unknown and give 0 seconds, with no fallback.
            if (_coreDeck.InputTempo < 1)
                return 0;
            return 60.0 / _coreDeck.InputTempo * beats;
        }

        /// <summary>
        /// Converts an amount of beats to seconds. Does not factor any time offset. Assumes 128 BPM if input tempo is not available.
        /// </summary>
        /// <param name="beats"></param>
        /// <returns></returns>
        public double BeatGridLinesToSeconds(double beats)
        {
            double tempo = _coreDeck.InputTempo;
            // Unknown tempo falls back to 128 BPM. At 128 BPM with 4 grid lines per beat, 4 grid
            // lines = 60/128*4/4 ≈ 0.469 s.
            if (tempo < 1)
                tempo = 128;
            return 60.0 / tempo * beats / _coreDeck.BeatGridLinesPerBeat;
        }

        public double BeatsToSecondsAtTime(double beats, double time)
        {
            double tempo = _coreDeck.GetInputTempoAtTime(time);
            // Same 128 BPM fallback, using the tempo at the given time so tempo-varying grids
            // convert correctly. At 128 BPM, 8 beats ≈ 3.75 s.
            if (tempo < 1)
                tempo = 128;
            return 60.0 / tempo * beats;
        }

        public double BeatGridLinesPerBeat
        {
            get { return _coreDeck.BeatGridLinesPerBeat; }
        }


        public double Gain
        {
            get { return _gain; }
            set
            {
                _gain = value;
                UpdateEngineVolume();
            }
        }

        public double Volume
        {
            // Read from the engine, not from _volume.
            get { return CoreDeck.Volume; }
            set
            {
                // Rejects values outside 0..1 before storing, so the stored volume is always in
                // range.
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value", "value must be between 0 and 1");

                _volume = value;
                UpdateEngineVolume();
                RaisePropertyChanged(() => Volume);
            }
        }

        private void UpdateEngineVolume()
        {
            // Gain is in decibels on top of the volume; the default of 0 leaves the volume as set.
            CoreDeck.Volume = _volume * Math.Pow(10, _gain / 20);
        }


        public bool RenderWave(WaveRenderArgs args)
        {
            return (CoreDeck).RenderWave(args);
        }

        public SongStructure SongStructure
        {
            get { return _songStructure; }
            set
            {
                this._songStructure = value;
            }
        }
        /// <summary>
        /// Goes negative if the position passes the duration before Update stops playback; while
        /// unloaded it is minus the engine position.
        /// </summary>
        public TimeSpan TimeLeft { get { return Duration - Position; } }
        private string _songName;
        public string SongName
        {
            get { return _songName; }
            set
            {
                _songName = value;
                this.RaisePropertyChanged("SongName");
            }
        }

        private string _albumName;
        public string AlbumName
        {
            get { return _albumName; }
            set
            {
                _albumName = value;
                this.RaisePropertyChanged("AlbumName");
            }
        }

        private int _overallEnergy;
        public int OverallEnergy
        {
            get { return _overallEnergy; }
            set
            {
                _overallEnergy = value;
                this.RaisePropertyChanged("OverallEnergy");
            }
        }

        public CamelotKey MainKey
        {
            get { return _mainKey; }
            set
            {
                _mainKey = value;
                this.RaisePropertyChanged("MainKey");
            }
        }

        private string _artist;
        public string Artist
        {
            get { return _artist; }
            set
            {
                _artist = value;
                this.RaisePropertyChanged("Artist");
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            protected set
            {
                _errorMessage = value;
                this.RaisePropertyChanged(() => ErrorMessage);
            }
        }
        private bool _hasMediaError;
        public bool HasMediaError
        {
            get { return _hasMediaError; }
            protected set
            {
                _hasMediaError = value;
                this.RaisePropertyChanged(() => HasMediaError);
            }
        }

        /// <summary>
        /// See the documentation on BasicDeck.AudioDevicePlaybackTime
        /// </summary>
        public double AudioDevicePlaybackTime
        {
            get { return CoreDeck.AudioDevicePlaybackTime; }
        }

        #region Private Fields

        private readonly BasicDeck _coreDeck;
        private IList<double> _beats;
        private DeckState _deckState;
        private TimeSpan _duration;

        #endregion

        public DeckState DeckState
        {
            get { return _deckState; }
        }

        private void SetFileNotFoundError()
        {
            HasMediaError = true;
            ErrorMessage = "Audio file was not found";
        }
    }


    public class EnergyLevelSegmentAnalysis
    {
        private IList<double> _data;

        public double StartTime { get; set; }
        public double EndTime { get; set; }
        public IList<double> Data
        {
            get { return _data ?? (_data = new List<double>()); }
            set { _data = value; }
        }

        public double Tempo { get; set; }

        public double VolumeDb { get; set; }
    }
}
