using System.Windows;

namespace IxleLia.UI.Extensions;

public static class WindowExtensions
{
    /// <summary>
    /// Returns the WpfScreen for this window, as WpfScreen.GetScreenFrom determines it.
    /// </summary>
    public static WpfScreen GetScreen(this Window window)
    {
        return WpfScreen.GetScreenFrom(window);
    }
}
