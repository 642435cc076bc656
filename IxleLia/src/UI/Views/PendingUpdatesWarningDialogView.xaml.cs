using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for PendingUpdatesWarningDialogView.xaml
    /// </summary>
    public partial class PendingUpdatesWarningDialogView : UserControl
    {
        /// <summary>
        /// Layout and behaviour are defined in the XAML.
        /// </summary>
        public PendingUpdatesWarningDialogView()
        {
            InitializeComponent();
        }
    }
}
