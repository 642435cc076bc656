// Stand-in for the audio engine's decks. A deck loads a WAV file in the background, plays by advancing a
// clock (there is no sound device), seeks, converts between seconds and beats on the beat grid it was given,
// and draws the min/max peaks of its samples into a Pbgra32 buffer with its own renderer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Danceability.AudioEngine
{
  public class BasicDeck
  {
    const uint WaveColor = 0xFF3FA9F5;
    const uint CursorColor = 0xFFFFFFFF;

    /// <summary>The playback clock of the (absent) output device, shared by all decks.</summary>
    static readonly Stopwatch DeviceClock = Stopwatch.StartNew();

    readonly object _sync = new object();
    WaveFile _audio;
    double[] _beats = new double[0];
    int _loadGeneration;
    bool _loading;
    double _loadProgress;
    double _headerDuration;
    bool _play;
    // Deck time at the device time _anchorDeviceTime; while playing, the deck time runs on from there.
    double _anchorTime;
    double _anchorDeviceTime;

    internal BasicDeck()
    {
      FileName = string.Empty;
      Volume = 1.0;
      BeatGridLinesPerBeat = 1;
    }

    public string FileName { get; set; }

    public double Volume { get; set; }

    public double InputTempo { get; private set; }

    public int BeatGridLinesPerBeat { get; set; }

    /// <summary>0 until loading starts, 1 once the file is loaded or has failed to load.</summary>
    public double LoadProgress
    {
      get { lock (_sync) return _loadProgress; }
    }

    public bool IsReadyToPlay
    {
      get { lock (_sync) return _audio != null; }
    }

    public bool IsAnalyzingWaveform
    {
      get { lock (_sync) return _loading; }
    }

    /// <summary>Seconds; taken from the file's header while it loads, 0 when it could not be read.</summary>
    public double Duration
    {
      get { lock (_sync) return DurationCore(); }
    }

    public double AudioDevicePlaybackTime
    {
      get { return DeviceClock.Elapsed.TotalSeconds; }
    }

    public bool Play
    {
      get { lock (_sync) return _play; }
      set
      {
        lock (_sync)
        {
          if (_play == value)
            return;
          Anchor(TimeAt(AudioDevicePlaybackTime));
          _play = value;
        }
      }
    }

    public TimeSpan Time
    {
      get { return FromSeconds(GetTimeAtDevicePlaybackTime(AudioDevicePlaybackTime)); }
    }

    public double GetTimeAtDevicePlaybackTime(double deviceTime)
    {
      lock (_sync) return TimeAt(deviceTime);
    }

    public double PredictTimeAtDevicePlaybackTime(double deviceTime)
    {
      return GetTimeAtDevicePlaybackTime(deviceTime);
    }

    public void Seek(double time)
    {
      lock (_sync)
      {
        double duration = DurationCore();
        Anchor(Math.Max(0, duration > 0 ? Math.Min(time, duration) : time));
      }
    }

    public void SeekForCueing(double time)
    {
      Seek(time);
    }

    public void SeekForSegmentMixing(double time)
    {
      Seek(time);
    }

    /// <summary>
    /// Stops the deck and loads the file in the background; an empty path unloads it. The cue-point data
    /// is for the cue curve, which this renderer does not draw.
    /// </summary>
    public void SetFile(string path, IList<double> beats, double tempo, double duration, CuePointDetectionData cuePointData = null)
    {
      int generation;
      lock (_sync)
      {
        _play = false;
        Anchor(0);
        _audio = null;
        _loadProgress = 0;
        _headerDuration = 0;
        _beats = beats == null ? new double[0] : beats.ToArray();
        InputTempo = tempo;
        FileName = path ?? string.Empty;
        _loading = FileName.Length > 0;
        generation = ++_loadGeneration;
      }
      if (FileName.Length > 0)
        Task.Run(() => Load(path, generation));
    }

    void Load(string path, int generation)
    {
      WaveFile audio = null;
      try
      {
        audio = WaveFile.Read(path, (duration, progress) =>
        {
          lock (_sync)
          {
            if (generation != _loadGeneration)
              return;
            _headerDuration = duration;
            _loadProgress = Math.Min(progress, 0.99);
          }
        });
      }
      catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
      {
        // A file the deck cannot read ends loading with no audio and a duration of 0.
      }
      catch (Exception e)
      {
        ErrorHandling.Report(e);
      }
      lock (_sync)
      {
        if (generation != _loadGeneration)
          return;
        _audio = audio;
        _loading = false;
        _loadProgress = 1;
        // A deck told to play while loading starts its clock now.
        _anchorDeviceTime = AudioDevicePlaybackTime;
      }
    }

    /// <summary>A null renderer is the deck's own; this engine has no other.</summary>
    public void SetExternalWaveformRenderer(IntPtr renderer)
    {
      if (renderer != IntPtr.Zero)
        throw new NotSupportedException("The engine draws waveforms with its own renderer only.");
    }

    /// <summary>
    /// Clears the buffer, then draws for each pixel column the span between the lowest and highest sample of
    /// its part of TimeStart..TimeEnd, and the cursor. Returns false when there is nothing to draw.
    /// </summary>
    public unsafe bool RenderWave(WaveRenderArgs args)
    {
      if (args.Buffer == IntPtr.Zero || args.Width <= 0 || args.Height <= 0)
        return false;
      for (int y = 0; y < args.Height; y++)
      {
        uint* row = (uint*)((byte*)args.Buffer + (long)y * args.Pitch);
        for (int x = 0; x < args.Width; x++)
          row[x] = 0;
      }
      WaveFile audio;
      lock (_sync)
        audio = _audio;
      double secondsPerColumn = (args.TimeEnd - args.TimeStart) / args.Width;
      if (audio == null || secondsPerColumn <= 0)
        return false;

      double middle = args.Height / 2.0;
      double scale = middle * args.VerticalScale;
      for (int x = 0; x < args.Width; x++)
      {
        // Each column also takes the first sample of the next one, so neighbouring columns join up.
        long first = (long)Math.Floor((args.TimeStart + x * secondsPerColumn) * audio.SampleRate);
        long last = (long)Math.Floor((args.TimeStart + (x + 1) * secondsPerColumn) * audio.SampleRate);
        first = Math.Max(first, 0);
        last = Math.Min(last, audio.Samples.Length - 1);
        if (first > last)
          continue;
        float min = audio.Samples[first], max = min;
        for (long i = first + 1; i <= last; i++)
        {
          min = Math.Min(min, audio.Samples[i]);
          max = Math.Max(max, audio.Samples[i]);
        }
        int top = Math.Max(0, (int)Math.Round(middle - max * scale));
        int bottom = Math.Min(args.Height, (int)Math.Round(middle - min * scale));
        for (int y = top; y < bottom; y++)
          ((uint*)((byte*)args.Buffer + (long)y * args.Pitch))[x] = WaveColor;
      }
      if (args.EnableCursor)
      {
        int cursor = (int)Math.Floor((args.CursorTime - args.TimeStart) / secondsPerColumn);
        if (cursor >= 0 && cursor < args.Width)
          for (int y = 0; y < args.Height; y++)
            ((uint*)((byte*)args.Buffer + (long)y * args.Pitch))[cursor] = CursorColor;
      }
      return true;
    }

    /// <summary>
    /// Position on the beat grid: between two given beats by linear steps, before and after them by the
    /// first and last beat's spacing. With fewer than two beats the grid runs at the input tempo from the
    /// single beat (or 0); with no tempo either, a beat is a second.
    /// </summary>
    public double ConvertSecondsToBeats(double seconds)
    {
      double[] beats = _beats;
      if (beats.Length >= 2)
      {
        int i = GridIndex(beats, seconds);
        return i + (seconds - beats[i]) / (beats[i + 1] - beats[i]);
      }
      return (seconds - GridOrigin(beats)) / GridPeriod();
    }

    public double ConvertBeatsToSeconds(double beat)
    {
      double[] beats = _beats;
      if (beats.Length >= 2)
      {
        int i = (int)Math.Max(0, Math.Min(Math.Floor(beat), beats.Length - 2));
        return beats[i] + (beat - i) * (beats[i + 1] - beats[i]);
      }
      return GridOrigin(beats) + beat * GridPeriod();
    }

    public double GetInputTempoAtTime(double time)
    {
      double[] beats = _beats;
      if (beats.Length < 2)
        return InputTempo;
      int i = GridIndex(beats, time);
      return 60.0 / (beats[i + 1] - beats[i]);
    }

    /// <summary>The nearest beat grid line; a deck with no beats or tempo has no grid and keeps the time.</summary>
    public TimeSpan GetSnappedTime(TimeSpan time)
    {
      if (_beats.Length < 2 && InputTempo <= 0)
        return time;
      double line = Math.Round(ConvertSecondsToBeats(time.TotalSeconds) * BeatGridLinesPerBeat);
      return FromSeconds(ConvertBeatsToSeconds(line / BeatGridLinesPerBeat));
    }

    /// <summary>Lets a deck keep its clock inside a range; the basic deck plays straight on.</summary>
    internal virtual double ApplyLoop(double time, double startTime)
    {
      return time;
    }

    double TimeAt(double deviceTime)
    {
      if (!_play || _audio == null)
        return _anchorTime;
      double time = ApplyLoop(_anchorTime + (deviceTime - _anchorDeviceTime), _anchorTime);
      return Math.Min(time, _audio.Duration);
    }

    void Anchor(double time)
    {
      _anchorTime = time;
      _anchorDeviceTime = AudioDevicePlaybackTime;
    }

    double DurationCore()
    {
      return _audio != null ? _audio.Duration : _headerDuration;
    }

    static int GridIndex(double[] beats, double seconds)
    {
      int i = Array.BinarySearch(beats, seconds);
      if (i < 0)
        i = ~i - 1;
      return Math.Max(0, Math.Min(i, beats.Length - 2));
    }

    static double GridOrigin(double[] beats)
    {
      return beats.Length == 1 ? beats[0] : 0;
    }

    double GridPeriod()
    {
      return InputTempo > 0 ? 60.0 / InputTempo : 1.0;
    }

    static TimeSpan FromSeconds(double seconds)
    {
      return TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
    }
  }

  public sealed class PreparationDeck : BasicDeck
  {
    internal PreparationDeck()
    {
    }
  }

  /// <summary>An effect slot of a play deck; this engine has no effects.</summary>
  public sealed class Effect
  {
  }

  /// <summary>
  /// A mixing deck. EQ, sync and headphone settings are kept (there is no sound to apply them to); a loop
  /// keeps the clock inside CurrentLoopRange.
  /// </summary>
  public sealed class PlayDeck : BasicDeck
  {
    bool _loopEnable;
    Tuple<double, double> _beatLoopRange;

    internal PlayDeck(int deckNumber)
    {
      DeckNumber = deckNumber;
      BassVolume = 1.0;
      MidRangeVolume = 1.0;
      TrebleVolume = 1.0;
      LoopSize = 4;
    }

    public int DeckNumber { get; internal set; }

    public bool BeatSyncEnable { get; set; }

    public bool HeadphoneEnable { get; set; }

    public double BassVolume { get; set; }

    public double MidRangeVolume { get; set; }

    public double TrebleVolume { get; set; }

    /// <summary>Length in beats of a loop started from the current position.</summary>
    public double LoopSize { get; set; }

    public bool LoopEnable
    {
      get { return _loopEnable; }
      set
      {
        // The clock restarts from the current position, so it does not jump when the loop changes.
        double now = Time.TotalSeconds;
        Seek(now);
        if (value && !_loopEnable)
          _beatLoopRange = Tuple.Create(now, ConvertBeatsToSeconds(ConvertSecondsToBeats(now) + LoopSize));
        _loopEnable = value;
      }
    }

    /// <summary>Start and end (seconds) of a loop set by hand; it takes the place of the beat loop.</summary>
    public Tuple<double, double> ManualLoopRange { get; set; }

    public Tuple<double, double> CurrentLoopRange
    {
      get { return _loopEnable ? ManualLoopRange ?? _beatLoopRange : null; }
    }

    public IEnumerable<Effect> Effects
    {
      get { return Enumerable.Empty<Effect>(); }
    }

    /// <summary>A WAV file has no stems.</summary>
    public bool IsStemsFile
    {
      get { return false; }
    }

    public IEnumerable<string> StemsNames
    {
      get { return Enumerable.Empty<string>(); }
    }

    internal override double ApplyLoop(double time, double startTime)
    {
      var range = CurrentLoopRange;
      if (range == null || range.Item2 <= range.Item1 || startTime >= range.Item2 || time < range.Item2)
        return time;
      return range.Item1 + (time - range.Item1) % (range.Item2 - range.Item1);
    }
  }
}
