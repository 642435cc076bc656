using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The button that opens the add-songs window.
    /// </summary>
    public partial class AddFilesAndFoldersView : UserControl
    {
        public AddFilesAndFoldersView()
        {
            InitializeComponent();
        }
    }
}
