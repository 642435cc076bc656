using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The rename-files panel of the tag editor.
    /// </summary>
    public partial class EditTagsRenameFilesView : UserControl
    {
        public EditTagsRenameFilesView()
        {
            InitializeComponent();
        }
    }
}
