using System.Runtime.Serialization;
using System.ServiceModel;
using System.ComponentModel;

namespace IxleLia.Analysis5.Contracts
{
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class LicenseCheckResult
    {
        /// <summary>
        /// Returns true if the license code passed to LicenseCheckRequest is valid for use.
        /// 
        /// DO NOT do any rounding or license code checking on your own.  The VIPCode that is
        /// passed in to the CheckLicense request is the absolute authority on your license state.
        /// 
        /// This flag will also return false if the user has hit a demo limit and is no longer using the demo.
        /// </summary>
        [DataMember]
        public bool IsValid { get; set; }

        /// <summary>
        /// Filled in when an LicenseCheckRequest.ActivationCode is wrong or it is for a different machine address.
        /// </summary>
        /// <remarks>Always empty string for demos or site licenses.</remarks>
        [DataMember(EmitDefaultValue = false), DefaultValue(null)]
        public ActivationResult Activation { get; set; }

        /// <summary>
        /// A user readable message about the license state.
        /// </summary>
        [DataMember]
        public string LicenseMessage { get; set; }

        /// <summary>
        /// True when the product must be upgraded to a newer version.
        /// Is always false when connecting to the KeyDetection file requests, since
        /// IsValid will be false, the library will stop responding to key detection requests.
        /// </summary>
        [DataMember]
        public bool UpgradeRequired { get; set; }

        /// <summary>
        /// True when the product can upgrade to a newer version.  The product will stop responding to
        /// KeyDetection file requests (IsValid is false) until the user gets upgraded.
        /// </summary>
        [DataMember]
        public bool UpgradeAvailable { get; set; }

        /// <summary>
        /// Url to open when they need to upgrade
        /// </summary>
        [DataMember]
        public string UpgradeURL { get; set; }

        /// <summary>
        /// Set when the VIP code validates successfully.  It should be displayed in to the user and the webpage opened.
        /// </summary>
        [DataMember, DefaultValue("")]
        public string OpenWebsiteURL { get; set; }

        /// <summary>
        /// Whether this VIP code is for a demo version of the LANRAVAN library or not
        /// </summary>
        [DefaultValue(false), DataMember(EmitDefaultValue = false)]
        public bool IsDemo { get; set; }

        /// <summary>
        /// When this is not null, it indcates the demo counter status.  If null, indicates that
        /// demo limits have been exceeded and the library will no longer respond to key detection requests.
        /// </summary>
        [DataMember(EmitDefaultValue = false), DefaultValue(null)]
        public DemoUsage DemoUsage { get; set; }

        /// <summary>
        /// If the VIPCode is no longer valid, this property contains the VIPCode that was in the LicenseCheckRequest
        /// otherwise, it should be ignored.
        /// </summary>
        [DataMember]
        public string InvalidLicenseCode { get; set; }

        /// <summary>
        /// Gets or sets a flag which indicates if the membership is about due.
        /// </summary>
        [DataMember]
        public bool IsMembershipDueSoon { get; set; }

        /// <summary>
        /// Gets or sets the number of days until the membership ends.
        /// </summary>
        [DataMember]
        public int? DaysUntilMembershipDue { get; set; }
    }
}
