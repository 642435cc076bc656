using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.UI.Converters;
using System.Windows;

namespace IxleLia.UI.Controls
{
    /// <summary>
    /// None means no arrow; ArrowAlignment places the arrow along the chosen side.
    /// </summary>
    public enum ArrowPlacement
    {
        Top,
        Bottom,
        Left,
        Right,
        None
    }

    public enum ArrowAlignment
    {
        TopLeft,
        Center,
        BottomRight,
    }
}
