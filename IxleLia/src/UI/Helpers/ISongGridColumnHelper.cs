using System.ComponentModel.Composition;
using IxleLia.UI.ViewModels;
using IxleLia.Domain;
using IxleLia.Data;
using IxleLia.Services;

namespace IxleLia.UI.Helpers
{
    public interface ISongGridColumnHelper : IColumnHelper
    {
        /// <summary>
        /// Returns only the columns the user is allowed to hide.
        /// </summary>
        SongColumn[] GetHideableColumns();
    }

}
