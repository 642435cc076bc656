using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>
    /// Defines energy segment data.
    /// </summary>
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class EnergySegmentData
    {
        /// <summary>Segment start time.</summary>
        [DataMember]
        public double StartTime { get; set; }

        /// <summary>Segment end time.</summary>
        [DataMember]
        public double EndTime { get; set; }

        /// <summary>The featureset used by the energy analysis algorithm.</summary>
        [DataMember]
        public List<double> Features { get; set; }

        /// <summary>The calculated average volume level.</summary>
        [DataMember]
        public double VolumeRmsDb { get; set; }
    }
}
