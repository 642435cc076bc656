using System.Windows.Controls;
using System.Windows.Threading;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for ITunesImportView.xaml
    /// </summary>
    public partial class ITunesImportView : UserControl
    {
        /// <summary>
        /// Markup-only view; its layout and bindings are defined entirely in XAML.
        /// </summary>
        public ITunesImportView()
        {
            InitializeComponent();
        }
    }
}
