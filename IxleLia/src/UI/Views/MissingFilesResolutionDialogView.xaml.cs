using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for MissingFilesResolutionDialogView.xaml
    /// </summary>
    public partial class MissingFilesResolutionDialogView : UserControl
    {
        /// <summary>
        /// Layout and behaviour are defined entirely in the XAML.
        /// </summary>
        public MissingFilesResolutionDialogView()
        {
            InitializeComponent();
        }
    }
}
