/*
 * What the update check found: whether a newer version of the program is available or required.
 */
namespace IxleLia.Services
{
    public class ApplicationUpdateInfo
    {
        public ApplicationUpdateInfo(UpdateAvailability availability)
        {
            Availability = availability;
        }

        public UpdateAvailability Availability { get; }
    }
}
