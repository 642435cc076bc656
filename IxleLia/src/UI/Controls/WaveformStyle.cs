using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.UI.Converters;
using System.Windows;

namespace IxleLia.UI.Controls
{
    /// <summary>
    /// Drawing style for the waveform, either block or zig-zag shapes.
    /// </summary>
    public enum WaveformStyle
    {
        Block,
        ZigZag
    }
}
