/*
 * Two overlay upgrade-prompt view models that add nothing to
 * UpgradeNotificationPanelBaseViewModel. Each passes the licensing service up and inherits the
 * upgrade and close commands, so they differ from the base only by type.
 */
using IxleLia.Framework.Conditions;
using IxleLia.Properties;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels.UpgradeNotifications
{
    public class UpgradeNotificationOverlayPanel2ViewModel : UpgradeNotificationPanelBaseViewModel
    {
        public UpgradeNotificationOverlayPanel2ViewModel(ILicensingService licensingService)  : base(licensingService)
        {
        }
    }

    public class UpgradeNotificationOverlayPanelViewModel : UpgradeNotificationPanelBaseViewModel
    {
        public UpgradeNotificationOverlayPanelViewModel(ILicensingService licensingService)  : base(licensingService)
        {
        }
    }
}
