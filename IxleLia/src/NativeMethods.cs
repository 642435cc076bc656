/*
 * Win32 calls of the program itself. WM_SHOWME is a message registered under a fixed name, so a
 * second instance and the running one agree on its number: the second posts it to every top-level
 * window and the running one (SystemEventsListener) brings its main window to the front.
 */
using System;
using System.Runtime.InteropServices;

namespace IxleLia
{
    internal static class NativeMethods
    {
        public static readonly int WM_SHOWME = RegisterWindowMessage("WM_SHOWME_IXLELIA");

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);
    }
}
