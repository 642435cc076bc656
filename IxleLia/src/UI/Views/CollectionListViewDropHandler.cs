using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using IxleLia.Framework.UI.DragDrop;
using IxleLia.Framework.UI.DragDrop.Utilities;
using IxleLia.Messages;
using IxleLia.Services;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Views
{
	public class CollectionListViewDropHandler : IDropTarget
	{
        private ICollectionManager _manager;
        private Framework.Messenger _messenger;

        public CollectionListViewDropHandler(ICollectionManager manager, Framework.Messenger messenger)
        {
            _manager = manager;
            _messenger = messenger;
        }

		public virtual void DragOver(IDropInfo dropInfo)
        {
            // When the data can't be accepted, effects and adorner are left as they were rather
            // than reset.
            if (!CanAcceptData(dropInfo)) {}
            else if (dropInfo.InsertIndex > 0) {
                dropInfo.Effects = DragDropEffects.Copy;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
            else {
                dropInfo.Effects = DragDropEffects.None;
                dropInfo.DropTargetAdorner = null;
            }
        }

		public virtual void Drop(IDropInfo dropInfo)
        {
            int insertIndex = dropInfo.InsertIndex;
            IList targetList = GetList(dropInfo.TargetCollection);
            var reordered = ExtractData(dropInfo.DragInfo.Data).Cast<CollectionViewModel>();

            // Only a drag within the same control counts as a reorder, so the items are removed
            // from the source before being re-inserted.
            if (dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
            {
                IList sourceList = GetList(dropInfo.DragInfo.SourceCollection);
                foreach (var item in reordered) {
                    int index = sourceList.IndexOf(item);
                    if (index != -1) {
                        sourceList.RemoveAt(index);
                        // Removing an item that sat above the insert point shifts later items up
                        // by one, so the index follows. Example: moving index 1 to insert index 4
                        // leaves insert index 3 after removal.
                        if (sourceList == targetList && index < insertIndex) {
                            insertIndex--;
                        }
                    }
                }

                // This message is published only for a reorder within the same control, before the
                // items are re-inserted.
                _messenger.Publish(new PlaylistChangedMessage());
            }

            foreach (var item in reordered) {
                targetList.Insert(insertIndex++, item);
            }

            // Only collection entries get a sequence number, so other item types in the list never
            // shift the numbering.
            IEnumerable<CollectionViewModel> list = targetList.Cast<IListViewItemViewModel>().Where(d => typeof(CollectionViewModel).IsAssignableFrom(d.GetType())).Cast<CollectionViewModel>();
            int sequence = 0;
            foreach (var collection in list)
            {
                // Sequence is rewritten from zero in list order, so it always matches the visible
                // position after a drop.
                collection.Sequence = sequence;
                sequence++;
            }

            _messenger.Publish(new LibraryChangedMessage());
            // The list is lazy, so this re-reads targetList and saves the same ordering that was
            // just numbered.
            _manager.UpdateCollections(list.Select(cv => cv.CollectionInfo));
        }

		public static bool CanAcceptData(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null) {
                return false;
            }
            if (dropInfo.DragInfo.SourceCollection == dropInfo.TargetCollection) {
                return GetList(dropInfo.TargetCollection) != null;
            }
            // Items coming from a different plain items control are refused.
            if (dropInfo.DragInfo.SourceCollection is ItemCollection) {
                return false;
            }
            // A drop onto a descendant of the dragged item's own control is refused.
            return TestCompatibleTypes(dropInfo.TargetCollection, dropInfo.Data) && !IsChildOf(dropInfo.VisualTargetItem, dropInfo.DragInfo.VisualSourceItem);
        }

		public static IEnumerable ExtractData(object data)
        {
            // Strings are enumerable but count as a single item here, not as a sequence of
            // characters.
            if (data is IEnumerable && !(data is string)) {
                return (IEnumerable)data;
            }
            return Enumerable.Repeat(data, 1);
        }

		public static IList GetList(IEnumerable enumerable)
        {
            // For a collection view the underlying source list is edited, not the view itself.
            if (enumerable is ICollectionView) {
                return ((ICollectionView)enumerable).SourceCollection as IList;
            }
            return enumerable as IList;
        }

		protected static bool IsChildOf(UIElement targetItem, UIElement sourceItem)
        {
            for (ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(targetItem); itemsControl != null; itemsControl = ItemsControl.ItemsControlFromItemContainer(itemsControl)) {
                if (itemsControl == sourceItem) {
                    return true;
                }
            }
            return false;
        }

		protected static bool TestCompatibleTypes(IEnumerable target, object data)
        {
            TypeFilter filter = (Type t, object o) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>);
            // Reads T from every IEnumerable<T> the target implements, to compare against the
            // common base type of the dragged items.
            var list = target.GetType().FindInterfaces(filter, null).Select(i => i.GetGenericArguments().Single());
            if (list.Count() > 0) {
                Type dataType = TypeUtilities.GetCommonBaseClass(ExtractData(data));
                return list.Any(t => t.IsAssignableFrom(dataType));
            }
            // A target with no generic element type accepts anything as long as it is an IList.
            return target is IList;
        }
	}
}
