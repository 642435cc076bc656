using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>Defines cue point data.</summary>
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class CuePointResult
    {
        /// <summary>The energy level of a start point.</summary>
        [DataMember]
        public int EnergyLevel { get; set; }

        /// <summary>Time in seconds</summary>
        [DataMember]
        public double Time { get; set; }
    }
}
