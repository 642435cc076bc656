/*
 * What DragDrop tells a drop handler about a drag over its control: the item container under the
 * mouse, the collection holding it, and the index a drop would insert at (before the item when
 * the mouse is over its upper half, after it otherwise; past the end when over no item). The
 * handler sets Effects and the adorner to show; both start as none.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using IxleLia.Framework.UI.DragDrop.Utilities;

namespace IxleLia.Framework.UI.DragDrop
{
    public class DropInfo : IDropInfo
    {
        public DropInfo(ItemsControl visualTarget, DragEventArgs e, IDragInfo dragInfo)
        {
            DragInfo = dragInfo;
            Data = dragInfo.Data;
            VisualTarget = visualTarget;
            var item = DragDrop.FindItemContainer(visualTarget, e.OriginalSource as DependencyObject, out var itemsOwner);
            TargetCollection = itemsOwner.ItemsSource ?? itemsOwner.Items;
            if (item == null)
            {
                InsertIndex = itemsOwner.Items.Count;
                return;
            }

            VisualTargetItem = item;
            InsertIndex = itemsOwner.ItemContainerGenerator.IndexFromContainer(item);
            if (e.GetPosition(item).Y > item.RenderSize.Height / 2)
            {
                InsertPosition = RelativeInsertPosition.AfterTargetItem;
                InsertIndex++;
            }
        }

        public object Data { get; }

        public IDragInfo DragInfo { get; }

        public DropTargetAdorners? DropTargetAdorner { get; set; }

        public DragDropEffects Effects { get; set; }

        public int InsertIndex { get; }

        public RelativeInsertPosition InsertPosition { get; }

        public IEnumerable TargetCollection { get; }

        public UIElement VisualTarget { get; }

        public UIElement VisualTargetItem { get; }
    }
}
