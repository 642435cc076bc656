using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The search box above the results.
    /// </summary>
    public partial class SearchBoxView : UserControl
    {
        public SearchBoxView()
        {
            InitializeComponent();
        }
    }
}
