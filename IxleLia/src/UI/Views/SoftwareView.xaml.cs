using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The Software page.
    /// </summary>
    public partial class SoftwareView : UserControl
    {
        public SoftwareView()
        {
            InitializeComponent();
        }
    }
}
