using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The song details dialog; the dialog service finds it by the view model's name.
    /// </summary>
    public partial class EditSongDetailsDialogView : UserControl
    {
        public EditSongDetailsDialogView()
        {
            InitializeComponent();
        }
    }
}
