using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The Edit Tags page: the library list beside the tag editor.
    /// </summary>
    public partial class EditTagsTabView : UserControl
    {
        public EditTagsTabView()
        {
            InitializeComponent();
        }
    }
}
