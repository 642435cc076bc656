using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Notification panel about songs whose files are missing.
    /// </summary>
    public partial class MissingFilesNotificationPanelView : UserControl
    {
        public MissingFilesNotificationPanelView()
        {
            InitializeComponent();
        }
    }
}
