/*
 * What a drop target handler knows about a drag over it: the dragged data and its drag info, the
 * target control, item and collection, the insert position, and the effects and adorner it
 * chooses.
 */
using System.Collections;
using System.Windows;
using IxleLia.Framework.UI.DragDrop.Utilities;

namespace IxleLia.Framework.UI.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }

        IDragInfo DragInfo { get; }

        DropTargetAdorners? DropTargetAdorner { get; set; }

        DragDropEffects Effects { get; set; }

        int InsertIndex { get; }

        IEnumerable TargetCollection { get; }

        UIElement VisualTarget { get; }

        UIElement VisualTargetItem { get; }
    }
}
