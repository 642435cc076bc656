/*
 * Trigger action that scrolls a selector so its selected item is visible. It first uses the item's
 * generated container; when virtualization has created none, it falls back to the item's index on
 * a VirtualizingStackPanel host.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;
using IxleLia.Framework.UI.Extensions;

namespace IxleLia.UI.Interactivity
{
    class ScrollSelectedItemIntoView : TriggerAction<Selector>
    {
        protected override void Invoke(object parameter)
        {
            var item = AssociatedObject.SelectedItem;
            if (AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement cont)
            {
                cont.BringIntoView();
                return;
            }

            var index = AssociatedObject.Items.IndexOf(item);
            // An index of -1 means there is no selection or the item is not in Items.
            if (index < 0)
                return;
                
            var itemsHost = AssociatedObject.GetItemsHost();
            if (!(itemsHost is VirtualizingStackPanel vsp))
                return;

            vsp.BringIndexIntoView(index);
        }
    }
}
