using System.Windows;
using System.Windows.Controls;
using IxleLia.Projections;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for EditTagsGlobalReplaceView.xaml
    /// </summary>
    public partial class EditTagsGlobalReplaceView : UserControl
    {
        /// <summary>
        /// This view adds no code behind; its behaviour comes from the XAML and its bound data.
        /// </summary>
        public EditTagsGlobalReplaceView()
        {
            InitializeComponent();
        }
    }
}
