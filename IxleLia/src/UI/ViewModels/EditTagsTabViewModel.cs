using Autofac.Features.OwnedInstances;
using IxleLia.Framework.UI;

namespace IxleLia.UI.ViewModels
{
    internal class EditTagsTabViewModel : SectionViewModel
    {
        /// <summary>
        /// Owned lets the container dispose the parts and their dependencies together with this
        /// tab.
        /// </summary>
        private readonly Owned<EditTagsViewModelParts> _viewModelParts;

        public EditTagsTabViewModel(Owned<EditTagsViewModelParts> viewModelParts)
        {
            _viewModelParts = viewModelParts;
            Title = "EDIT TAGS";
        }

        public ViewModelParts Parts => _viewModelParts.Value;
    }
}
