using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for MigrationView.xaml
    /// </summary>
    public partial class MigrationView : UserControl
    {
        /// <summary>
        /// This view only loads its XAML.
        /// </summary>
        public MigrationView()
        {
            InitializeComponent();
        }
    }
}
