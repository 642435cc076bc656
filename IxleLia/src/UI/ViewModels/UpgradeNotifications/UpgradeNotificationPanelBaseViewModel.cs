/*
 * Base for the upgrade-prompt panels, exposing an upgrade command and a close command. The upgrade
 * command checks the stored VIP code with the licensing service, picks an upgrade page from the
 * result, opens it in the browser and then closes the panel. The bottom-panel types below only
 * pass the licensing service up.
 */
using IxleLia.Framework.Conditions;
using IxleLia.Properties;
using IxleLia.Services;
using LANRAVAN.Integrations.WebBrowsers;
using System.Windows.Input;

namespace IxleLia.UI.ViewModels.UpgradeNotifications
{
    public abstract class UpgradeNotificationPanelBaseViewModel : NotificationPanelViewModel
    {
        private readonly ILicensingService _licensingService;

        public UpgradeNotificationPanelBaseViewModel(ILicensingService licensingService) 
        {
            _licensingService = licensingService;
        }

        public ICommand UpgradeCommand
        {
            get
            {
                // Commands creates the command once and caches it under this property.
                return Commands.GetOrCreateCommand(() => UpgradeCommand, OnUpgrade);                
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return Commands.GetOrCreateCommand(() => CloseCommand, Close);
            }
        }

        private void OnUpgrade()
        {
            string code = Settings.Default.VIPCode;

			bool isEntitledTo10 = _licensingService.ActivationStatus.IsValidVipCode;
            BrowserHelper.LaunchInBrowser("https://vendor.example/" + (isEntitledTo10 ? "get10" : "lanravan10upgrade") + (string.IsNullOrEmpty(code) ? "" : "?vipcode=" + code + "&platform=win"));
			// Close runs only after the launch call returns.
			Close();
        }
    }

    public class UpgradeNotificationBottomPanelViewModel : UpgradeNotificationPanelBaseViewModel
    {
        public UpgradeNotificationBottomPanelViewModel(ILicensingService licensingService) : base(licensingService) {}
    }

    public class UpgradeNotificationBottomPanel2ViewModel : UpgradeNotificationBottomPanelViewModel
    {
        public UpgradeNotificationBottomPanel2ViewModel(ILicensingService licensingService) : base(licensingService) { }
    }
}
