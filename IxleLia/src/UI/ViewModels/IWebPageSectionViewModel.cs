using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.Services;
using System.ComponentModel.Composition;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Each section pairs a heading with the file name of the page it shows.
    /// </summary>
    public interface IWebPageSectionViewModel
    {
        string Title { get; }
        string FileName { get; }
    }
}
