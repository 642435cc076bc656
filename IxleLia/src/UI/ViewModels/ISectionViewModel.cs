using System.ComponentModel;

namespace IxleLia.UI.ViewModels
{
    public interface ISectionViewModel : IxleLia.Framework.UI.IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Title shown as the section heading.
        /// </summary>
        string Title { get; }
    }
}
