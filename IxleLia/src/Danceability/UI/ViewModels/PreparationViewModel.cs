/*
 * A view model whose only member is the fixed title "PREPARE".
 */
using IxleLia.Framework.UI;
using NHibernate.Criterion;

namespace Danceability.UI.ViewModels
{
    class PreparationViewModel : ViewModel
    {
        public string Title => "PREPARE";
    }
}
