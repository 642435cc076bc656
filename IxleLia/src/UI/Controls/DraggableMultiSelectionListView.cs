/*
 * A list view that creates drag-friendly item containers and makes the protected SetSelectedItems
 * callable from outside.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace IxleLia.UI.Controls
{
	public class DraggableMultiSelectionListView : ListView
	{
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new DraggableMultiSelectionListViewItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is DraggableMultiSelectionListViewItem;
		}

		/// <summary>
		/// Passes the call straight to the base method and returns the base method's result.
		/// </summary>
		public new bool SetSelectedItems(IEnumerable selectedItems)
		{
			return base.SetSelectedItems(selectedItems);
		}
	}
}
