// Stand-in for the native functions of IxleLia.CLR: the cue-point analysis units and the external waveform renderer.
namespace IxleLia.CLR
{
  public static class CuePointAnalysisNative
  {
    /// <summary>The number of cue-point algorithms the engine implements.</summary>
    public static int GetAnalysisUnitCount()
    {
      return Danceability.AudioEngine.Core.CuePointAlgorithmVersions.Length;
    }

    /// <summary>There is no external renderer: a null pointer tells the decks to draw with their own.</summary>
    public static unsafe void* GetExternalWaveformRenderer()
    {
      return null;
    }
  }
}
