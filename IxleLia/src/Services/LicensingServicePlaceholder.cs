/*
 * Declares license status codes, license-check failure codes, and the result object a license
 * check returns.
 */
namespace IxleLia.Services
{
    public enum LicenseStatus
    {
        Licensed = 0,
        NoActivationCode = 1,
        InvalidActivationCode = 2
    }
    
    public enum LicenseCheckFailureType
    {
        None = 0,
        NoNetworkConnection = 1,
        CommunicationFailure = 2,
        ActivationDenied = 3
    }

    public class LicenseCheckResult
    {
        public bool Succeeded { get; set; }
        public string? Message { get; set; }
        public LicenseCheckFailureType FailureType { get; set; }

        /// <summary>
        /// True only for a failed check whose failure type is CommunicationFailure or
        /// NoNetworkConnection. A succeeded result returns false whatever its FailureType is.
        /// </summary>
        public bool FailedFromNetworkIssues()
        {
            return !Succeeded && FailureType is LicenseCheckFailureType.CommunicationFailure or LicenseCheckFailureType.NoNetworkConnection;
        }
    }
}
