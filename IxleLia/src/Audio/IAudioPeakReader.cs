/*
 * Contract for reading a required number of audio peaks from a file.
 */
using IxleLia.Framework;

namespace IxleLia.Audio
{
    public interface IAudioPeakReader
    {
        ReadAudioPeaksResult ReadPeaks(string fileName, int requiredNumberOfPeaks);
    }
}
