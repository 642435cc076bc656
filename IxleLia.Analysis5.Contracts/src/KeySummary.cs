using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>Defines Key Summary data.</summary>
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class KeySummary
    {
        /// <summary>The primary music key.</summary>
        [DataMember]
        public string MainKey { get; set; }

        /// <summary>Flag for the total duration of a track.</summary>
        [DataMember]
        public bool MainKeyIsSingleNote { get; set; }

        /// <summary>
        /// The key confidence (1.0=Min 5.0=Max) in the MainKey.
        /// </summary>
        [DataMember]
        public double MainKeyConfidence { get; set; }

        /// <summary>The second music key.</summary>
        [DataMember]
        public string SecondKey { get; set; }

        /// <summary>Flag for the total duration of a track.</summary>
        [DataMember]
        public bool SecondKeyIsSingleNote { get; set; }

        /// <summary>
        /// The key confidence (1.0=Min 5.0=Max) in the SecondKey.
        /// </summary>
        [DataMember]
        public double SecondKeyConfidence { get; set; }
    }
}
