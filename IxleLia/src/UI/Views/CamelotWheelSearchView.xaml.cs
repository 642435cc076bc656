using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    public partial class CamelotWheelSearchView : UserControl
    {
        /// <summary>
        /// Markup-only view whose layout and bindings live in its XAML.
        /// </summary>
        public CamelotWheelSearchView()
        {
            InitializeComponent();
        }
    }
}
