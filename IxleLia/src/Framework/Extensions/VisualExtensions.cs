/*
 * The size of a device-independent pixel of a visual's screen.
 */
using System.Windows;
using System.Windows.Media;

namespace IxleLia.Framework.Extensions
{
    public static class VisualExtensions
    {
        /// <summary>
        /// Device-independent pixels per device pixel, e.g. 1/1.5 at 150% scaling; null while the
        /// visual is not shown in a window.
        /// </summary>
        public static double? GetDpiFactor(this Visual visual)
        {
            var compositionTarget = PresentationSource.FromVisual(visual)?.CompositionTarget;
            if (compositionTarget == null)
            {
                return null;
            }

            return 1.0 / compositionTarget.TransformToDevice.M11;
        }
    }
}
