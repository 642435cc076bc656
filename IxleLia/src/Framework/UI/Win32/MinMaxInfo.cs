/*
 * Managed form of the WM_GETMINMAXINFO data: reserved point, maximised size and position, and
 * minimum and maximum tracking sizes, kept in native field order.
 */
namespace IxleLia.Framework.UI.Win32
{
    /// <summary>
    /// Corresponds to the WM_GETMINMAXINFO operating system message.
    /// Used to fix the maximised windows size.
    /// </summary>
    internal struct MinMaxInfo
    {
        public Point ptReserved;
        public Point ptMaxSize;
        public Point ptMaxPosition;
        public Point ptMinTrackSize;
        public Point ptMaxTrackSize;

        /// <summary>
        /// The native POINT: two 32-bit integers.
        /// </summary>
        public struct Point
        {
            public int X;
            public int Y;
        }
    }
}
