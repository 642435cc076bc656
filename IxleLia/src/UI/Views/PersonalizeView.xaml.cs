using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for PersonalizeView.xaml
    /// </summary>
    public partial class PersonalizeView : UserControl
    {
        /// <summary>
        /// Layout and behaviour are defined in the XAML.
        /// </summary>
        public PersonalizeView()
        {
            InitializeComponent();
        }
    }
}
