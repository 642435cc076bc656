using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>Defines key data.</summary>
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    [XmlRoot("SongSegmentResult", IsNullable = false)]
    public class SongSegmentResult
    {
        /// <summary>The key of a segment.</summary>
        [DataMember]
        public string Key { get; set; }

        /// <summary>Flag for the total duration of a track.</summary>
        [DataMember]
        public bool IsSingleNote { get; set; }

        /// <summary>Segment start time.</summary>
        [DataMember]
        public double StartTime { get; set; }

        /// <summary>Segment end time.</summary>
        [DataMember]
        public double EndTime { get; set; }

        /// <summary>
        /// The key confidence (1.0=Min 5.0=Max)
        /// </summary>
        [DataMember]
        public double KeyConfidence { get; set; }
    }
}
