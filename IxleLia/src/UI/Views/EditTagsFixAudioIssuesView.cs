using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for FixAudioIssuesView.xaml
    /// </summary>
    public partial class EditTagsFixAudioIssuesView : UserControl
    {
        /// <summary>
        /// Markup-only view; its layout and bindings are defined entirely in XAML.
        /// </summary>
        public EditTagsFixAudioIssuesView()
        {
            InitializeComponent();
        }
    }
}
