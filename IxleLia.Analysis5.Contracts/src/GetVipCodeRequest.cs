/*
 * Request body for GetVipCode, carrying one App Store receipt string as its only data member.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class GetVipCodeRequest
    {
        [DataMember]
        public string AppStoreReceipt { get; set; }
    }
}
