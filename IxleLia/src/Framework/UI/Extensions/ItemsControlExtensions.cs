/*
 * Reads the panel that hosts an items control's generated item containers. It does this through
 * reflection on the control's non-public ItemsHost property, looked up on the control's runtime
 * type.
 */
namespace IxleLia.Framework.UI.Extensions
{
    using System;
    using System.Reflection;
    using System.Windows.Controls;

    internal static class ItemsControlExtensions
    {
        /// <summary>
        /// Gets the items host panel of an items control.
        /// </summary>
        /// <param name="control">The items control to get the host panel for.</param>
        /// <returns>The items host panel.</returns>
        public static Panel GetItemsHost(this ItemsControl control)
        {
            // Direct call to the VirtualizingStackPanel is well a known limitation of the framework,
            // so this solution refers to the panel by name and uses reflection.
            // The VirtualizingStackPanel is used as the ItemsHost by default for all Listbox-derived controls.
            // See http://msdn.microsoft.com/en-us/library/ms748087.aspx#tree

            var itemsPresenterPanel = control.GetType().GetProperty("ItemsHost", BindingFlags.NonPublic | BindingFlags.Instance);
            // A missing property is reported as InvalidOperationException rather than as a null
            // result.
            if (itemsPresenterPanel == null)
            {
                throw new InvalidOperationException("Reflection on ItemsControl has failed to find the ItemsHost property");
            }
            // The as cast returns null when the stored value is not a Panel, so callers must
            // handle a null host.
            return itemsPresenterPanel.GetValue(control, new object[0]) as Panel;
        }
    }
}
