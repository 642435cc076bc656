/*
 * The Analyze & Browse tab of the main window: the library, its search and the analysis queue.
 */
using Autofac.Features.OwnedInstances;

namespace IxleLia.UI.ViewModels
{
    internal class AnalyzeTabViewModel : SectionViewModel
    {
        /// <summary>
        /// Owned gives the page its own lifetime scope, so its parts share one ScopedMessenger.
        /// </summary>
        private readonly Owned<AnalyzeViewModelParts> _viewModelParts;

        public AnalyzeTabViewModel(Owned<AnalyzeViewModelParts> viewModelParts)
        {
            _viewModelParts = viewModelParts;
            Title = "ANALYZE";
        }

        public ViewModelParts Parts => _viewModelParts.Value;
    }
}
