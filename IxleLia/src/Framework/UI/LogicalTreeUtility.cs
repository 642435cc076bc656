/*
 * Finds the nearest logical-tree ancestor of type T, starting from the element's parent and
 * recursing upward; returns null once a node has no logical parent.
 */
using System.Windows;

namespace IxleLia.Framework.UI
{

    internal static class LogicalTreeUtility
    {
        public static T TryFindParent<T>(DependencyObject child)
        where T : DependencyObject
        {
            var parentObject = LogicalTreeHelper.GetParent(child);

            if (null == parentObject)
            {
                return null;
            }

            var parent = parentObject as T;
            if (null != parent)
            {
                return parent;
            }

            return TryFindParent<T>(parentObject);
        }
    }
}
