using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class ActivationResult
    {
        /// <summary>
        /// Gets or sets the activation code.
        /// </summary>
        [DataMember]
        public string Code { get; set; }
        /// <summary>
        /// Gets or sets the activation date.
        /// </summary>
        [DataMember]
        public string Date { get; set; }

    }
}
