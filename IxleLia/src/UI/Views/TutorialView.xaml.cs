using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The Tutorial page.
    /// </summary>
    public partial class TutorialView : UserControl
    {
        public TutorialView()
        {
            InitializeComponent();
        }
    }
}
