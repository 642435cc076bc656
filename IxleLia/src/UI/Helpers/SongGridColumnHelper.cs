/*
 * The song grid's columns as the user settings keep them: which ones may be hidden, and showing or
 * hiding one by name. The results view models offer the hideable ones in the grid's context menu.
 */
using System.Linq;
using IxleLia.Services;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Helpers
{
    internal class SongGridColumnHelper : IService, ISongGridColumnHelper
    {
        private readonly ISettingsProvider _settingsProvider;

        public SongGridColumnHelper(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public SongColumn[] GetHideableColumns()
        {
            return _settingsProvider.SongColumnSettings.Where(column => column.CanBeHidden).ToArray();
        }

        public void Show(string columnName)
        {
            _settingsProvider.SetSongColumnVisibility(columnName, true);
        }

        public void Hide(string columnName)
        {
            _settingsProvider.SetSongColumnVisibility(columnName, false);
        }

        public void UpdateVisibility(SongColumn column)
        {
            _settingsProvider.SetSongColumnVisibility(column.Name, column.IsVisible);
        }
    }
}
