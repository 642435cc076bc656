/*
 * Toggles between dark and light themes and reports whether light mode is active.
 */
using MahApps.Metro;

namespace IxleLia.Services
{
    public interface IApplicationThemeService
    {
        void ToggleDarkMode();


        bool IsLightMode();
    }
}
