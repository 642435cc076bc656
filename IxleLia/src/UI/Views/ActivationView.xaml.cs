using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The membership panel of the main window.
    /// </summary>
    public partial class ActivationView : UserControl
    {
        public ActivationView()
        {
            InitializeComponent();
        }
    }
}
