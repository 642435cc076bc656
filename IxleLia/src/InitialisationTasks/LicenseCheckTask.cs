/*
 * Checks a stored VIP code with the licence server at start, so analysis is enabled once the code
 * is confirmed. The check runs in the background; its result arrives as an activation status.
 */
using IxleLia.Services;

namespace IxleLia.InitialisationTasks
{
    internal class LicenseCheckTask : IInitialisationTask
    {
        private readonly ILicensingService _licensingService;

        public LicenseCheckTask(ILicensingService licensingService)
        {
            _licensingService = licensingService;
        }

        public bool DoTask()
        {
            if (_licensingService.IsLicenseKeySpecified)
            {
                _licensingService.RecheckLicense();
            }

            return true;
        }
    }
}
