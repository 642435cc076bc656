using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>Defines energy data.</summary>
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class EnergySegmentResult
    {
        /// <summary>The energy level of a segment.</summary>
        [DataMember]
        public int EnergyLevel { get; set; }

        /// <summary>Segment start time.</summary>
        [DataMember]
        public double StartTime { get; set; }

        /// <summary>Segment end time.</summary>
        [DataMember]
        public double EndTime { get; set; }

        /// <summary>The calculated volume level.</summary>
        [DataMember]
        public double Volume { get; set; }
    }
}
