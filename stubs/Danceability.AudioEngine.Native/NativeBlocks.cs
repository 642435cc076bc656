// Stand-in for the native memory blocks of the audio engine that Danceability.AudioEngine keeps handles to
// (render arguments, cue-point detection data, an exported waveform). A handle's Get() gives the block,
// Reset(0) releases it, Dispose releases it too.
using System;
using System.Collections.Generic;

namespace Danceability.AudioEngine
{
  /// <summary>The renderer's own arguments: the styling parameters by name and the cue curve colour (Pbgra32).</summary>
  public sealed class RenderArgsBlock
  {
    public readonly Dictionary<string, ParameterInfo> TweakParameters = new Dictionary<string, ParameterInfo>();
    public uint CueCurveColor;
  }

  public sealed class NativeWaveRenderArgs : IDisposable
  {
    RenderArgsBlock _block = new RenderArgsBlock();

    public RenderArgsBlock Get()
    {
      return _block;
    }

    /// <summary>The callers only pass 0, which releases the block.</summary>
    public void Reset(long pointer)
    {
      _block = null;
    }

    void IDisposable.Dispose()
    {
      _block = null;
    }
  }

  /// <summary>The engine's per-beat scores behind a CuePointDetectionData.</summary>
  public sealed class NativeCuePointDetectionData : IDisposable
  {
    public NativeCuePointDetectionData(double[] scores)
    {
      Scores = scores;
    }

    public double[] Scores { get; private set; }

    void IDisposable.Dispose()
    {
      Scores = null;
    }
  }

  public sealed class ExportedWaveformBlock
  {
    public double Duration;
    public int StemCount;
  }

  public sealed class NativeExportedWaveform : IDisposable
  {
    ExportedWaveformBlock _block;

    public NativeExportedWaveform(double duration, int stemCount)
    {
      _block = new ExportedWaveformBlock { Duration = duration, StemCount = stemCount };
    }

    public ExportedWaveformBlock Get()
    {
      return _block;
    }

    /// <summary>The callers only pass 0, which releases the block.</summary>
    public void Reset(long pointer)
    {
      _block = null;
    }

    void IDisposable.Dispose()
    {
      _block = null;
    }
  }

  public static class NativeMethods
  {
    /// <summary>Fills the destination block with the source block's contents.</summary>
    public static void CopyRenderArgs(RenderArgsBlock destination, RenderArgsBlock source)
    {
      destination.TweakParameters.Clear();
      foreach (var parameter in source.TweakParameters)
        destination.TweakParameters[parameter.Key] = parameter.Value;
      destination.CueCurveColor = source.CueCurveColor;
    }

    public static void FreeExportedWaveform(ExportedWaveformBlock waveform)
    {
      if (waveform != null)
      {
        waveform.Duration = 0;
        waveform.StemCount = 0;
      }
    }

    public static double GetExportedWaveformDuration(ExportedWaveformBlock waveform)
    {
      return waveform.Duration;
    }

    public static int GetExportedWaveformStemCount(ExportedWaveformBlock waveform)
    {
      return waveform.StemCount;
    }
  }
}
