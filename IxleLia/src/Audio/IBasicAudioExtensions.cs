using System;

namespace IxleLia.Audio
{
    using DirectShowLib;

    public static class IBasicAudioExtensions
    {
        /// <summary>
        /// DirectShow volume is in hundredths of a decibel, from -10000 to 0. A scale of 5000 maps
        /// a linear factor x to 5000*log10(x), so 0.1 becomes -5000 and 1 becomes 0.
        /// </summary>
        private const double VolumeScaleFactor = 5000;
        private const int DSHOW_VOLUME_MIN = -10000;
        private const int DSHOW_VOLUME_MAX = 0;

        public static double GetNormalisedVolume(this IBasicAudio basicAudio)
        {
            var volume = 0;
            DsError.ThrowExceptionForHR(basicAudio.get_Volume(out volume));

            // The inverse mapping: -10000 reads back as 0.01, not 0.
            return Math.Pow(10, volume/VolumeScaleFactor);
        }

        public static void SetNormalisedVolume(this IBasicAudio basicAudio, double volume)
        {
            int newVolume;
            // Values above 1 clamp to full volume. Zero, negative and NaN values map to the
            // minimum.
            if (volume > 1)
            {
                newVolume = DSHOW_VOLUME_MAX;
            }
            else if (volume > 0)
            {
                newVolume = (int)(VolumeScaleFactor*Math.Log10(volume));
                if (newVolume < DSHOW_VOLUME_MIN)
                {
                    newVolume = DSHOW_VOLUME_MIN;
                }
            }
            else
            {
                newVolume = DSHOW_VOLUME_MIN;
            }

            DsError.ThrowExceptionForHR(basicAudio.put_Volume(newVolume));
        }
    }
}
