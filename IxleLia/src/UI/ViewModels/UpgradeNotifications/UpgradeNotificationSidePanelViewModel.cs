/*
 * A side-panel upgrade prompt that adds nothing to UpgradeNotificationPanelBaseViewModel beyond
 * its own type; it inherits the upgrade and close commands.
 */
using IxleLia.Framework.Conditions;
using IxleLia.Properties;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels.UpgradeNotifications
{
    public class UpgradeNotificationSidePanelViewModel : UpgradeNotificationPanelBaseViewModel
    {
        public UpgradeNotificationSidePanelViewModel(ILicensingService licensingService)  : base(licensingService)
        {
        }
    }
}
