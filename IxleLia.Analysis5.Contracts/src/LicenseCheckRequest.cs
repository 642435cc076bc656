using System.Runtime.Serialization;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class LicenseCheckRequest
    {
        /// <summary>
        /// The VIP code for this user.
        /// </summary>
        [DataMember]
        public string VIPCode { get; set; }

        /// <summary>
        /// Name of the product.
        /// </summary>
        [DataMember]
        public string ProductName { get; set; }

        /// <summary>
        /// The version of the product.
        /// </summary>
        [DataMember]
        public string ProductVersion { get; set; }

        /// <summary>
        /// What operating system? Mac, Windows or Web.
        /// </summary>
        [DataMember]
        public string Platform { get; set; }

        /// <summary>
        /// The network identifier of the machine.
        /// </summary>
        [DataMember]
        public string NetworkID { get; set; }
    }
}
