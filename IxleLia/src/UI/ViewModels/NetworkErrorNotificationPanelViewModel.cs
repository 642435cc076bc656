/*
 * The notification panel shown when the licence server could not be reached to check the stored
 * VIP code; the view tells the user to check the Internet connection. It closes like any panel.
 */
namespace IxleLia.UI.ViewModels
{
    public class NetworkErrorNotificationPanelViewModel : NotificationPanelViewModel
    {
    }
}
