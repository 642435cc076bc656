using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ComponentModel;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>
    /// Container of serialized segment data needed for full analysis from LanravanSongAnalyzer/KeyDetectionLib
    /// </summary>
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class SegmentData
    {
        /// <summary>
        /// The segment start time
        /// </summary>
        [DataMember]
        public double StartTime { get; set; }

        /// <summary>
        /// The segment end time
        /// </summary>
        [DataMember]
        public double EndTime { get; set; }

        /// <summary>
        /// The full serialized pitch probabilities for this segment
        /// </summary>
        [DataMember]
        public List<double> PitchProbabilities { get; set; }

        /// <summary>
        /// The full serialized key features for this segment
        /// </summary>
        [DataMember]
        public List<double> Features { get; set; }
    }
}
