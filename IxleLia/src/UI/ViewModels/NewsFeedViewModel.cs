/*
 * Exposes the news feed address and unread count to the view, forwarding the service's change
 * notifications for both. When the embedded browser reports a failed navigation, Url switches to a
 * bundled offline page. The next change to the service's unread count clears that state and
 * re-raises Url, so the live feed is tried again.
 */
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Reflection;
using System.Web;
using System.Windows.Navigation;
using IxleLia.Domain;
using IxleLia.Services;
using LANRAVAN.Logging;

namespace IxleLia.UI.ViewModels
{
    public class NewsFeedViewModel : SectionViewModel
    {
        private readonly INewsFeedService _service;
        /// <summary>
        /// Set by a failed browser navigation and cleared only by an unread-count change; while
        /// true, Url returns the local error page.
        /// </summary>
        private bool _newsFeedBrowserErrorDetected;

        public NewsFeedViewModel(INewsFeedService service)
        {
            _service = service;
            Title    = "News";

            this.ConnectPropertyNotifications(_service, s => s.NewsFeedUrl, () => Url);
            this.ConnectPropertyNotifications(_service, s => s.UnreadNewsItemsCount, () => UnreadNewsItemsCount);

            _service.PropertyChanged += HandleNewsFeedPropertyChanged;
        }

        private void HandleNewsFeedPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to NewsFeedUrl alone does not reset the error, so Url keeps returning the
            // fallback page until the count changes.
            if (e.PropertyName == nameof(INewsFeedService.UnreadNewsItemsCount))
            {
                _newsFeedBrowserErrorDetected = false;
                RaisePropertyChanged(nameof(Url));
            }
        }

        public string Url
        {
            get { return _newsFeedBrowserErrorDetected ? GetErrorPageUrl() : _service.NewsFeedUrl; }
        }

        public int UnreadNewsItemsCount
        {
            get { return _service.UnreadNewsItemsCount; }
        }

        private string GetErrorPageUrl()
        {
            // The page is looked up beside the executing assembly, under Resources/NewsFeed.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase), "Resources/NewsFeed/NewsFeedUnavailable.html");
        }

        public void WebBrowserNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            _newsFeedBrowserErrorDetected = true;
            RaisePropertyChanged(nameof(Url));
            // Marking the event handled stops further processing of the failure; the raised Url
            // notification makes the view load the fallback page.
            e.Handled = true;
        }
    }
}
