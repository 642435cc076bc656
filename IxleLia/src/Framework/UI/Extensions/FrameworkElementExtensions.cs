/*
 * Walks the visual tree upward one parent at a time, starting with the element's parent, and
 * returns the first ancestor of type T, or null when the root is reached without a match.
 */
namespace IxleLia.Framework.UI.Extensions
{
    using System.Windows;
    using System.Windows.Media;

    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Iterates up the element tree hierarchy and returns the first ancestor that matches type T.
        /// </summary>
        public static T FindAncestor<T>(this FrameworkElement element) where T : FrameworkElement
        {
            var container = VisualTreeHelper.GetParent(element);

            while (container != null && !(container is FrameworkElement))
            {
                container = VisualTreeHelper.GetParent(container);
            }

            if (container == null)
            {
                return default(T);
            }

            var containerAsT = container as T;

            if (containerAsT == null)
            {
                containerAsT = FindAncestor<T>((FrameworkElement)container);
            }

            return containerAsT;
        }
    }
}
