/*
 * Reply to GetVipCode: the Success flag reports the outcome, and VipCode carries the returned code
 * string.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class GetVipCodeResponse
    {
        [DataMember]
        public bool Success { get; set; }
        [DataMember]
        public string VipCode { get; set; }
    }
}
