/*
 * Places one window over another: the crash dialog opens where the main window was.
 */
using System.Windows;

namespace IxleLia.Helpers
{
    internal static class WindowLocationHelper
    {
        /// <summary>
        /// The centre of the window in screen coordinates, or null when there is no visible window.
        /// </summary>
        public static Point? GetWindowCenter(Window window)
        {
            if (window == null || !window.IsVisible)
            {
                return null;
            }

            return new Point(window.Left + window.ActualWidth / 2, window.Top + window.ActualHeight / 2);
        }

        /// <summary>
        /// Centres the window at the point once it knows its size; without a point it opens in the
        /// centre of the screen.
        /// </summary>
        public static void CenterWindowAtPoint(Window window, Point? center)
        {
            if (center == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Loaded += (sender, args) =>
            {
                window.Left = center.Value.X - window.ActualWidth / 2;
                window.Top = center.Value.Y - window.ActualHeight / 2;
            };
        }
    }
}
