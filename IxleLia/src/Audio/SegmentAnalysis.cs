using System.Collections.Generic;

namespace IxleLia.Audio
{
    /// <summary>
    /// Analysis result for one time span of a track, with its pitch probabilities and feature
    /// values.
    /// </summary>
    public class SegmentAnalysis
    {
        public double StartTime { get; set; }

        public double EndTime { get; set; }

        public List<double> PitchProbabilities { get; set; }
        public List<double> Features { get; set; }
    }
}
