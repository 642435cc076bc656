using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The track player on the Analyze page: the song in the player with its waveform, segments
    /// and transport buttons.
    /// </summary>
    public partial class SongAudioView : UserControl
    {
        public SongAudioView()
        {
            InitializeComponent();
        }
    }
}
