/*
 * The search box of a page: its text filters the page's results by title and artist.
 */
using System.Windows.Input;
using IxleLia.Framework.UI;
using IxleLia.Messages;

namespace IxleLia.UI.ViewModels
{
    public class SearchBoxViewModel : ViewModel
    {
        private readonly ScopedMessenger _localMessenger;
        /// <summary>
        /// Starts as an empty string rather than null, so comparisons and the published text are
        /// never null.
        /// </summary>
        private string _searchText = string.Empty;

        public SearchBoxViewModel(ScopedMessenger localMessenger)
        {
            _localMessenger = localMessenger;
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // Null is treated as the empty string, so setting "" and then null counts as no
                // change and publishes nothing.
                var text = value ?? string.Empty;
                if (_searchText == text)
                {
                    return;
                }

                _searchText = text;
                RaisePropertyChanged(nameof(SearchText));
                // Published only on a real change, on the page's scoped messenger.
                _localMessenger.Publish(new SearchTextChangedMessage { SearchText = text });
            }
        }

        /// <summary>
        /// Clearing goes through the setter, so clearing an already empty box raises nothing and
        /// publishes nothing.
        /// </summary>
        public ICommand ClearSearchCommand => Commands.GetOrCreateCommand(() => SearchText = string.Empty);
    }
}
