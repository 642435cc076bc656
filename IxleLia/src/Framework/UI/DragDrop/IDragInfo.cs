/*
 * What a drag source handler knows about a drag being started: the items and control it comes
 * from, and the data and effects it sets for the drag.
 */
using System.Collections;
using System.Windows;

namespace IxleLia.Framework.UI.DragDrop
{
    public interface IDragInfo
    {
        object Data { get; set; }

        DragDropEffects Effects { get; set; }

        IEnumerable SourceItems { get; }

        IEnumerable SourceCollection { get; }

        UIElement VisualSource { get; }

        UIElement VisualSourceItem { get; }
    }
}
