// Stand-in for the audio engine's render styles, deck actions and styling parameters that
// Danceability.AudioEngine.WaveRenderArgs carries to the native renderer.
using System.Windows.Media;

namespace Danceability.AudioEngine
{
  public enum WaveformStyle
  {
    DetailedWaveform
  }

  public enum DeckAction
  {
    None
  }

  public enum ParameterType
  {
    Color
  }

  /// <summary>A named renderer setting; a colour is kept as 32-bit ARGB.</summary>
  public class ParameterInfo
  {
    public string Name { get; set; }
    public ParameterType Type { get; set; }
    public uint ColorValue { get; private set; }

    public void SetColor(Color color)
    {
      ColorValue = (uint)(color.A << 24 | color.R << 16 | color.G << 8 | color.B);
    }
  }
}
