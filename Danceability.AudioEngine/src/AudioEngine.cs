/*
 * Wraps native render settings, cue-point data and an exported waveform in disposable classes that
 * release their native handles. WaveRenderArgs keeps drawing settings as public managed fields
 * next to a native argument block, and ShallowCopy duplicates both. WaveformImageExporter reads
 * duration and stem count from its native handle on each access. Every class uses the dispose
 * pattern: Dispose(true) releases native state, disposes the handle wrapper and suppresses the
 * finalizer, while the finalizer path only touches the native handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Windows.Media;

namespace Danceability.AudioEngine
{
  public class WaveRenderArgs : IDisposable
  {
    public bool DevMode;
    public double TimeStart;
    public double TimeEnd;
    public double HighlightTimeStart;
    public double HighlightTimeEnd;
    public IntPtr Buffer;
    public int Width;
    public int Height;
    public int Pitch;
    public double DpiScale;
    public bool EnableCursor;
    public double CursorTime;
    public double VerticalScale;
    public WaveformStyle Style;
    public int ViewMode;
    public bool DisableEffects;
    public DeckAction DeckActionPreview;
    public int BeatsPostProcessing;
    public int BeatsAnalysisMethod;
    public bool BeatsAlignToGrid;
    public bool BeatsShape;
    public bool EnableLoopHighlight;
    public int FFTIndex;
    public int LayerSelect;
    public bool ExtendBeatGrid;
    public double CueCurveHeightFraction;
    public double TopPaddingFraction;
    public double BottomPaddingFraction;
    /// <summary>
    /// Native argument block owned by this instance; ShallowCopy fills another instance's block
    /// from it, and disposal resets it.
    /// </summary>
    private readonly NativeWaveRenderArgs _args;

    public WaveRenderArgs()
    {
      _args = new NativeWaveRenderArgs();
      VerticalScale = 1.0;
      DpiScale = 1.0;
    }

    public WaveRenderArgs(WaveformStyle style) : this()
    {
      Style = style;
    }

    /// <summary>
    /// Styling parameters and the cue curve colour live in the native block, so ShallowCopy
    /// carries them.
    /// </summary>
    public void SetTweakParameter(ParameterInfo parameter)
    {
      _args.Get().TweakParameters[parameter.Name] = parameter;
    }

    public Color CueCurveColor
    {
      get
      {
        uint c = _args.Get().CueCurveColor;
        return Color.FromArgb((byte)(c >> 24), (byte)(c >> 16), (byte)(c >> 8), (byte)c);
      }
      set { _args.Get().CueCurveColor = (uint)(value.A << 24 | value.R << 16 | value.G << 8 | value.B); }
    }

    ~WaveRenderArgs()
    {
      Dispose(false);
    }

    private unsafe void DestroyArgs()
    {
      _args.Reset(0L);
    }

    private unsafe void FinalizeArgs()
    {
      _args.Reset(0L);
    }

    /// <summary>
    /// The copy gets its own native block, filled through CopyRenderArgs, and then each managed
    /// field is assigned, so both objects describe the same render.
    /// </summary>
    public unsafe WaveRenderArgs ShallowCopy()
    {
      WaveRenderArgs copy = new WaveRenderArgs();
      // Destination comes first and source second: the new object's block receives this object's
      // contents.
      NativeMethods.CopyRenderArgs(copy._args.Get(), _args.Get());
      copy.DevMode = DevMode;
      copy.TimeStart = TimeStart;
      copy.TimeEnd = TimeEnd;
      copy.HighlightTimeStart = HighlightTimeStart;
      copy.HighlightTimeEnd = HighlightTimeEnd;
      // Only the pointer value is copied, so both objects draw into the same pixel memory.
      copy.Buffer = Buffer;
      copy.Width = Width;
      copy.Height = Height;
      copy.Pitch = Pitch;
      copy.EnableCursor = EnableCursor;
      copy.CursorTime = CursorTime;
      copy.VerticalScale = VerticalScale;
      copy.Style = Style;
      copy.ViewMode = ViewMode;
      copy.DisableEffects = DisableEffects;
      copy.DeckActionPreview = DeckActionPreview;
      copy.BeatsPostProcessing = BeatsPostProcessing;
      copy.BeatsAnalysisMethod = BeatsAnalysisMethod;
      copy.BeatsAlignToGrid = BeatsAlignToGrid;
      copy.BeatsShape = BeatsShape;
      copy.EnableLoopHighlight = EnableLoopHighlight;
      copy.FFTIndex = FFTIndex;
      copy.LayerSelect = LayerSelect;
      copy.ExtendBeatGrid = ExtendBeatGrid;
      copy.DpiScale = DpiScale;
      copy.CueCurveHeightFraction = CueCurveHeightFraction;
      copy.TopPaddingFraction = TopPaddingFraction;
      copy.BottomPaddingFraction = BottomPaddingFraction;
      return copy;
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The finally clause disposes the handle wrapper even if resetting the native block
        // throws.
        try
        {
          DestroyArgs();
        }
        finally
        {
          ((IDisposable)_args).Dispose();
        }
      }
      else
      {
        // Finalizer path resets only the native handle and leaves the wrapper object alone, since
        // other managed objects may already be finalized.
        FinalizeArgs();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      // Native state is already released here, so the finalizer must not run it again.
      GC.SuppressFinalize(this);
    }
  }

  public class CuePointDetectionData : IDisposable
  {
    public IEnumerable<Tuple<double, int>> PredictedCuePoints;
    public IEnumerable<Tuple<double, int>> ReferenceCuePoints;
    public double[] PreAnalysisScores;
    public int StartBeat;
    /// <summary>
    /// Disposed only through an explicit Dispose call; Dispose(false) on the finalizer path leaves
    /// it untouched.
    /// </summary>
    public readonly NativeCuePointDetectionData NativeData;

    public CuePointDetectionData(NativeCuePointDetectionData nativeData)
    {
      NativeData = nativeData;
    }

    ~CuePointDetectionData()
    {
      Dispose(false);
    }

    public void ReleaseNative()
    {
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        ((IDisposable)NativeData).Dispose();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }

  public class WaveformImageExporter : IDisposable
  {
    private readonly NativeExportedWaveform _exporter;

    public WaveformImageExporter(NativeExportedWaveform exporter)
    {
      _exporter = exporter;
    }

    ~WaveformImageExporter()
    {
      Dispose(false);
    }

    private void DestroyExporter()
    {
      ReleaseExporter();
    }

    /// <summary>
    /// Frees the native waveform first, then resets the handle to zero.
    /// </summary>
    private unsafe void ReleaseExporter()
    {
      NativeMethods.FreeExportedWaveform(_exporter.Get());
      _exporter.Reset(0L);
    }

    public unsafe double Duration
    {
      get
      {
        // Queried from native memory on every read; nothing is cached.
        return NativeMethods.GetExportedWaveformDuration(_exporter.Get());
      }
    }

    public unsafe int StemCount
    {
      get
      {
        return NativeMethods.GetExportedWaveformStemCount(_exporter.Get());
      }
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          // The exporter's native memory is freed before the wrapper is disposed in the finally
          // clause.
          ReleaseExporter();
        }
        finally
        {
          ((IDisposable)_exporter).Dispose();
        }
      }
      else
      {
        // The finalizer still frees the native waveform, so memory is reclaimed even without an
        // explicit Dispose.
        ReleaseExporter();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
