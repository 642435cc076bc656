using System.ComponentModel.Composition;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Helpers
{
    /// <summary>
    /// Show and Hide address columns by name.
    /// </summary>
    public interface IColumnHelper
    {
        void Show(string columnName);
        void Hide(string columnName);
        void UpdateVisibility(SongColumn column);
    }
}
