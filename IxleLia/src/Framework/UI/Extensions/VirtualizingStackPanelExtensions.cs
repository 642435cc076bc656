/*
 * Scrolls a virtualizing stack panel so the item at a zero-based index is realized and visible, by
 * invoking the panel's non-public BringIndexIntoView method through reflection.
 */
namespace IxleLia.Framework.UI.Extensions
{
    using System;
    using System.Reflection;
    using System.Windows.Controls;

    internal static class VirtualizingStackPanelExtensions
    {
        /// <summary>
        /// Brings the specified item into view.
        /// </summary>
        /// <param name="stackPanel">The virtualized stack panel.</param>
        /// <param name="index">The position of the item starting from 0.</param>
        public static void BringIndexIntoView(this VirtualizingStackPanel stackPanel, int index)
        {
            MethodInfo bringIndexIntoViewMethod = stackPanel.GetType().GetMethod("BringIndexIntoView", BindingFlags.NonPublic | BindingFlags.Instance);
            if (bringIndexIntoViewMethod == null)
            {
                throw new InvalidOperationException("Reflection to find BringIndexIntoView method on VirtualizingStackPanel has failed");
            }
            // Exceptions thrown inside the invoked method reach the caller wrapped in a
            // TargetInvocationException.
            bringIndexIntoViewMethod.Invoke(stackPanel, new object[] { index });
        }
    }
}
