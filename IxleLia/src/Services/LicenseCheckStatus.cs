/*
 * Defines the upgrade availability a licensing check can report, with an optional URL, and a
 * message type that carries a nullable license status.
 */
namespace IxleLia.Services
{
    public class UpgradeInfo
    {
        public UpgradeInfo(UpgradeAvailability availability, string url)
        {
            Availability = availability;
            Url = url;
        }

        /// <summary>
        /// Without a URL, Url is the empty string rather than null.
        /// </summary>
        public UpgradeInfo(UpgradeAvailability availability)
        {
            Availability = availability;
            Url = string.Empty;
        }

        public UpgradeAvailability Availability { get; private set; }

        public string Url { get; private set; }
    }

    public enum UpgradeAvailability
    {
        NoneAvailable,
        Available,
        Required
    }
    
    class LicenseStatusChanged
    {
        public bool? LicenseStatus { get; set; }
    }
}
