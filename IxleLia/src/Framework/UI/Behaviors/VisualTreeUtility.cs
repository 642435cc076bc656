/*
 * Walks up the visual tree (falling back to the logical tree for content elements that have no
 * visual parent) to find the nearest ancestor of a given type.
 */
using System.Windows;
using System.Windows.Media;

namespace IxleLia.Framework.UI.Behaviors
{
    public static class VisualTreeUtility
    {
        /// <summary>
        /// Returns the nearest ancestor of type T, not the element itself, or null.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null)
            {
                if (parent is T found)
                {
                    return found;
                }
                parent = GetParent(parent);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }

            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }

            return LogicalTreeHelper.GetParent(element);
        }
    }
}
