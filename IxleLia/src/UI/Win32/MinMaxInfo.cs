using System.Runtime.InteropServices;
using IxleLia.Framework.Extensions;
using System.Windows;
using System.Windows.Interop;

namespace IxleLia.UI.Win32
{
    /// <summary>
    /// Sequential layout keeps the fields in declared order for marshalling, so do not reorder
    /// them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MinMaxInfo
    {
        public Point ptReserved;
        public Point ptMaxSize;
        public Point ptMaxPosition;
        public Point ptMinTrackSize;
        public Point ptMaxTrackSize;
    };
}
