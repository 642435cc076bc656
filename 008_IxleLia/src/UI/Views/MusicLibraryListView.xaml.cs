using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The library sidebar of the Analyze and Edit Tags pages.
    /// </summary>
    public partial class MusicLibraryListView : UserControl
    {
        public MusicLibraryListView()
        {
            InitializeComponent();
        }
    }
}
