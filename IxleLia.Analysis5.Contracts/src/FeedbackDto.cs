using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace IxleLia.Analysis5.Contracts
{
    /// <summary>
    /// Represents feedback from the user
    /// </summary>
    [DataContract(Namespace = ServiceConstants.ContractsNamespace)]
    public class FeedbackDto
    {
        /// <summary>
        /// The VIP code of the submitting user.
        /// </summary>
        [DataMember]
        public string VIPCode { get; set; }

        /// <summary>
        /// The feedback data.
        /// </summary>
        [DataMember]
        public string Feedback { get; set; }

        /// <summary>
        /// FeedbackType, Prioritize, ConsolidateLANRAVANWins, DB_Backup, DB_FreeU_Enterprise, DB_ITR, DB_Update_Available, DB_View_Queens_Castle, DB_View_Songs, DB_View_Tracks, DB_OTHER
        /// </summary>
        [DataMember]
        public string FeedbackType { get; set; }

        /// <summary>
        /// Name of the product, example IxleLia Analysis for Rekordbox
        /// </summary>
        [DataMember]
        public string Product { get; set; }

        /// <summary>
        /// What operating system? Mac, Windows or Web (cannonical key detection service website).
        /// </summary>
        [DataMember]
        public string Platform { get; set; }

        /// <summary>
        /// such as LANRAVAN 8.12.8078, VST-1.x or App-1.x
        /// </summary>
        [DataMember]
        public string ProductVersion { get; set; }

        /// <summary>
        /// The OS version - such as 10.13.4
        /// </summary>
        [DataMember]
        public string OSVersion { get; set; }

        /// <summary>
        /// The email address of the customer submitting the feedback.
        /// </summary>
        [DataMember]
        public string CustomerEmailAddress { get; set; }

        /// <summary>
        /// The subject of the email.
        /// </summary>
        [DataMember]
        public string Subject { get; set; }

        /// <summary>
        /// The item hash is optional metadata about the feedback.
        /// </summary>
        [DataMember(IsRequired = false)]
        public string ItemHash { get; set; }

        /// <summary>
        /// Additional system information about the user's processor count/type, sample data, library info.
        /// </summary>
        [DataMember(IsRequired=false)]
        public string SystemInformation { get; set; }
    }
}
