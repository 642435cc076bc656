/*
 * Declares a second COM interface to the analysis filter, reached through IUnknown. It has
 * switches for the pitch algorithm, benchmarking and loudness. It exposes algorithm and volume
 * version numbers, thread priority and pitch shift. It also returns feature arrays per segment or
 * per time range, raw or processed.
 */
using System;
using System.Runtime.InteropServices;

namespace IxleLia.Audio
{
    [ComImport]
    [Guid("7EF57A2C-4C83-4FB1-AD82-80E20007E576")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMagellanAnalysisFilter2
    {
        /// <summary>
        /// Each property accessor takes its own vtable slot in the declared order, so members must
        /// stay in this sequence.
        /// </summary>
        bool EnableMagellanPitchAlgorithm { get; set; }
        int AlgorithmVersion { get; }
        int ThreadPriority { get; set; }
        double[] GetFeatures(int segmentIndex);
        double[] GetRawFeatures(int segmentIndex);
        double[] ProcessFeatures(double[] rawFeatures);
        bool EnableBenchmark { get; set; }
        double PitchBenchmarkTime { get; }
        double[] GetFeaturesForTimeRange(double startTime, double endTime);
        double[] GetRawFeaturesForTimeRange(double startTime, double endTime);
        double[] GetHarmonicityFeaturesForTimeRange(double startTime, double endTime);
        double[] GetRawHarmonicityFeaturesForTimeRange(double startTime, double endTime);
        bool EnableLoudnessCalculation { get; set; }
        double Loudness { get; }
        int MajorAlgorithmVersion { get;set;}
        int GetKeyIndex(int segmentIndex);
        double PitchShift { get; set; }
        int VolumeAnalysisVersion { get; set; }
    }
}
