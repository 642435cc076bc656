/*
 * The view models that together make up one composite page, in display order.
 */
using System.Collections.ObjectModel;
using IxleLia.Framework.UI;

namespace IxleLia.UI.ViewModels
{
    public class ViewModelParts : ObservableCollection<IViewModel>
    {
    }
}
