using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class PartnerLicenseCheckResult
    {
        /// <summary>
        /// Returns true if the license code passed to LicenseCheckRequest is valid for use.
        /// For example, it's a valid code and has been activated.
        /// 
        /// DO NOT do any rounding or license code checking on your own.  The VIPCode that is
        /// passed in to the CheckLicense request is the absolute authority on your license state.
        /// 
        /// This flag will also return false if the user has hit a demo limit and is no longer using the demo.
        /// </summary>
        [DataMember]
        public bool IsValid { get; set; }

        /// <summary>
        /// A user readable message about the license state.
        /// </summary>
        [DataMember]
        public string LicenseMessage { get; set; }

        /// <summary>
        /// When true, the user must upgrade to a newer proudct.
        /// </summary>
        [DataMember]
        public bool IsUpgradeRequried { get; set; }

        /// <summary>
        /// Url to open when they need to upgrade
        /// </summary>
        [DataMember]
        public string UpgradeUrl { get; set; }
    }
}
