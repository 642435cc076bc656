/*
 * Start-up helpers that touch the process itself.
 */
using System.Runtime.InteropServices;

namespace IxleLia.Helpers
{
    internal static class InitializationHelper
    {
        /// <summary>
        /// Resets the floating-point unit to its default state, which native components loaded
        /// into the process may have changed.
        /// </summary>
        public static void ResetFp()
        {
            _fpreset();
        }

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void _fpreset();
    }
}
