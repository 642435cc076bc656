/*
 * Fills the drag data from the source items: a single item is dragged as itself, and several are
 * dragged as one typed list.
 */
namespace IxleLia.Framework.UI.DragDrop
{
    using System.Linq;
    using IxleLia.Framework.UI.DragDrop.Utilities;
    using System.Windows;

    /// <summary>
    /// Provides default drag behavior for a drag source.
    /// </summary>
    public class DefaultDragHandler : IDragSource
    {
        public virtual void StartDrag(IDragInfo dragInfo)
        {
            int itemCount = dragInfo.SourceItems.Cast<object>().Count();

            if (itemCount == 1)
            {
                dragInfo.Data = dragInfo.SourceItems.Cast<object>().First();
            }
            else if (itemCount > 1)
            {
                dragInfo.Data = TypeUtilities.CreateDynamicallyTypedList(dragInfo.SourceItems);
            }

            // With no source items Data is left as it was, and the drag allows copy or move only
            // when there is data.
            dragInfo.Effects = (dragInfo.Data != null) ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual void Dropped(IDropInfo dropInfo)
        {
        }
    }
}
