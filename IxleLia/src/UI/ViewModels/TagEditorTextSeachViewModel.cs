/*
 * The search box of the tag editor: its text filters the rows already loaded, by their database
 * fields and their file tags (EditTagsViewModel passes it on to the tag editor).
 */
using System.Windows.Input;
using IxleLia.Framework.UI;

namespace IxleLia.UI.ViewModels
{
    public class TagEditorTextSeachViewModel : ViewModel
    {
        private string _searchText = string.Empty;

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                var text = value ?? string.Empty;
                if (_searchText == text)
                {
                    return;
                }

                _searchText = text;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        public ICommand ClearSearchCommand => Commands.GetOrCreateCommand(() => SearchText = string.Empty);
    }
}
