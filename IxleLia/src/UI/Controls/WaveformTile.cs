/*
 * Holds waveform tile images with the view range each covers, plus the tile set, view range and
 * cursor settings that are passed together for drawing.
 */
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace IxleLia.UI.Controls
{
    internal class WaveformTile
    {
        public ImageSource Image;
        public ViewRange ViewRange;
    }

    internal class DrawingParameters
    {
        public WaveformTile[] Tiles;
        public ViewRange ViewRange;
        public bool EnableCursor;
        public double CursorTime;
    }
}
