using System.Runtime.Serialization;
using System.ServiceModel;
using System.ComponentModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class AlgorithmVersionsResult
    {
        /// <summary>
        /// The KeyAlgorithm version number
        /// </summary>
        [DataMember, DefaultValue(1)]
        public int Key { get; set; }

        /// <summary>
        /// The EnergyAlgorithm version number
        /// </summary>
        [DataMember, DefaultValue(1)]
        public int Energy { get; set; }

        /// <summary>
        /// The CuePointAlgorithm version number
        /// </summary>
        [DataMember, DefaultValue(1)]
        public int CuePoints { get; set; }

        /// <summary>
        /// The BeatGridAlgorithm version number
        /// </summary>
        [DataMember, DefaultValue(1)]
        public int BeatGrid { get; set; }
    }
}
