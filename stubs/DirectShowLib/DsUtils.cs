// Stand-in for DirectShowLib (DsUtils, DsFindPin): freeing media types and pin infos, and finding
// a filter's pin by direction.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class DsUtils
    {
        /// <summary>
        /// Frees the format block; the media type stays usable for its GUIDs.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mt)
        {
            if (mt == null)
                return;
            if (mt.formatPtr != IntPtr.Zero)
                Marshal.FreeCoTaskMem(mt.formatPtr);
            mt.formatPtr = IntPtr.Zero;
            mt.formatSize = 0;
        }

        /// <summary>
        /// A managed pin info holds no reference count to give back.
        /// </summary>
        public static void FreePinInfo(PinInfo pinInfo)
        {
        }
    }

    public static class DsFindPin
    {
        /// <summary>
        /// The pin at a zero-based index among the filter's pins of one direction, or null.
        /// </summary>
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            IEnumPins pins;
            if (vSource.EnumPins(out pins) < 0)
                return null;
            var pin = new IPin[1];
            while (pins.Next(1, pin, IntPtr.Zero) == 0)
            {
                PinInfo info;
                pin[0].QueryPinInfo(out info);
                if (info.dir == vDir && iIndex-- == 0)
                    return pin[0];
            }
            return null;
        }
    }
}
