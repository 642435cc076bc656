using System;
using System.Windows;
using System.Windows.Interop;

namespace IxleLia.Framework.Extensions
{
    public static class Win32WindowExtensions
    {
        /// <summary>
        /// Wraps a WPF window as the owner that Windows Forms dialogs take.
        /// </summary>
        public static System.Windows.Forms.IWin32Window GetIWin32Window(this Window window)
        {
            return new Win32Window(new WindowInteropHelper(window).Handle);
        }

        private class Win32Window : System.Windows.Forms.IWin32Window
        {
            public Win32Window(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
