/*
 * What DragDrop records when the mouse is pressed on an item of a drag source: the control, the
 * item container and the collection it comes from, and where the mouse went down. The drag
 * handler fills Data and Effects when the drag starts.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace IxleLia.Framework.UI.DragDrop
{
    public class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, UIElement visualSourceItem, ItemsControl itemsOwner, Point dragStartPosition)
        {
            VisualSource = visualSource;
            VisualSourceItem = visualSourceItem;
            SourceCollection = itemsOwner.ItemsSource ?? itemsOwner.Items;
            SourceItems = new[] { itemsOwner.ItemContainerGenerator.ItemFromContainer(visualSourceItem) };
            DragStartPosition = dragStartPosition;
        }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }

        public IEnumerable SourceItems { get; }

        public IEnumerable SourceCollection { get; }

        public UIElement VisualSource { get; }

        public UIElement VisualSourceItem { get; }

        public Point DragStartPosition { get; }
    }
}
