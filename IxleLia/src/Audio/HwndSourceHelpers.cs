using System;
using System.Windows.Interop;

namespace IxleLia.Audio
{
    public static class HwndSourceHelpers
    {
        /// <summary>
        /// Using -3 as the parent handle makes the window message-only, so it is never shown.
        /// </summary>
        static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        public static HwndSource CreateMessageOnlyHwndSource()
        {
            return new HwndSource(
                new HwndSourceParameters()
                {
                    ParentWindow = HWND_MESSAGE
                }
            );
        }

        /// <summary>
        /// Broadcasts are not allowed in a HWND_MESSAGE window.
        /// </summary>
        public static HwndSource CreateBroadcastListenerWindow()
        {
            return new HwndSource(
                new HwndSourceParameters()
                {
                    WindowName = "BroadcastListenerWindow" + Guid.NewGuid().ToString()
                }
	        );
        }
    }
}
