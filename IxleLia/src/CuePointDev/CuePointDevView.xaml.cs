/*
 * Code-behind for the cue-point developer window; its constructor only loads the XAML content.
 */
using System.Windows;

namespace IxleLia.CuePointDev
{
    /// <summary>
    /// Interaction logic for CuePointDevView.xaml
    /// </summary>
    public partial class CuePointDevView : Window
    {
        public CuePointDevView()
        {
            InitializeComponent();
        }
    }
}
