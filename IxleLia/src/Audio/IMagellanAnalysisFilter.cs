/*
 * Declares an internal COM interface, reached through IUnknown, for an analysis filter. The filter
 * splits audio into segments and reports per-segment pitch probabilities and start and end times.
 * It also reports tempo, beats, RMS and file duration. Method order defines the vtable layout, so
 * members must not be reordered.
 */
using System;
using System.Runtime.InteropServices;

namespace IxleLia.Audio
{
    [ComImport]
    [Guid("9F241DF4-5B21-427A-B759-D842A4F21BEB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMagellanAnalysisFilter
    {
        void SetSegmentBeatCount(int segmentSize);
        int GetSegmentCount();
        double GetSegmentPitchProbability(int segmentIndex, int pitchIndex);
        double GetSegmentStartTime(int segmentIndex);
        double GetSegmentEndTime(int segmentIndex);
        double GetTempo();
        double GetRms();
        double GetStandardPitch();
        double[] GetBeats();
        void SetTempoRange(double minimumBpm, double maximumBpm);
        double GetFileDuration();
        void SetBeats(double[] beatTimes);
    }
}
