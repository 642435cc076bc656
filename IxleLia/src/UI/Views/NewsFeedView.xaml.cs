using System.Windows.Controls;
using System.Windows.Navigation;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The News page: the news feed in a frame.
    /// </summary>
    public partial class NewsFeedView : UserControl
    {
        public NewsFeedView()
        {
            InitializeComponent();
        }

        private void HandleNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            (DataContext as NewsFeedViewModel)?.WebBrowserNavigationFailed(sender, e);
        }
    }
}
