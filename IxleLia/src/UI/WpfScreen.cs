using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace IxleLia.UI
{
    /// <summary>
    /// The screen (monitor) that shows a WPF window.
    /// </summary>
    public class WpfScreen
    {
        private readonly Screen _screen;

        private WpfScreen(Screen screen)
        {
            _screen = screen;
        }

        public static WpfScreen GetScreenFrom(Window window)
        {
            return new WpfScreen(Screen.FromHandle(new WindowInteropHelper(window).Handle));
        }
    }
}
