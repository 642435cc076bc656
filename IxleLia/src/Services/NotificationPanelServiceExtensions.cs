/*
 * Whether the notification panel shown now is of a given kind, so that a handler does not stack
 * a second panel of its kind on the first.
 */
namespace IxleLia.Services
{
    internal static class NotificationPanelServiceExtensions
    {
        public static bool IsShowingPanelOfType<T>(this INotificationPanelService notificationPanelService) where T : INotificationPanelViewModel
        {
            return notificationPanelService.IsVisible && notificationPanelService.ViewModel is T;
        }
    }
}
