using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IxleLia.Framework.UI.DragDrop;
using IxleLia.Framework.UI.DragDrop.Utilities;
using IxleLia.Messages;
using IxleLia.Services;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Views
{
	internal class CollectionListViewDragHandler : IDragSource
	{
		private ICollectionManager _manager;
		/// <summary>
		/// The manager is stored here, but neither method in this class uses it.
		/// </summary>
		public CollectionListViewDragHandler(ICollectionManager manager)
		{
			_manager = manager;
        }
		public virtual void StartDrag(IDragInfo dragInfo)
        {
            // Counting first decides the payload shape: a single item travels as itself, several
            // as one list, and none leaves Data null so the drag is refused.
            int itemCount = dragInfo.SourceItems.Cast<object>().Count();
            if (itemCount == 1) {
                dragInfo.Data = dragInfo.SourceItems.Cast<object>().First();
            } else if (itemCount > 1) {
                // Several selected collections are packed into one typed list so the drop side can
                // enumerate them as one payload.
                dragInfo.Data = TypeUtilities.CreateDynamicallyTypedList(dragInfo.SourceItems);
            }
            dragInfo.Effects = (dragInfo.Data != null) ? (DragDropEffects.Copy | DragDropEffects.Move) : DragDropEffects.None;
        }

		public virtual void Dropped(IDropInfo dropInfo)
        {
        }
	}
}
