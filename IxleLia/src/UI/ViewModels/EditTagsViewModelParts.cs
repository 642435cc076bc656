using IxleLia.Framework.UI;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    internal class EditTagsViewModelParts : ViewModelParts
    {
        public EditTagsViewModelParts(MusicLibraryListViewModel musicLibraryListViewModel, EditTagsViewModel editTagsViewModel)
        {
            // The analysis queue is hidden for the library list when it is shown inside the tag
            // editing tab.
            musicLibraryListViewModel.ShowAnlaysisQueue = false;
            // Parts are added in this order: the library list first, then the tag editor.
            Add(musicLibraryListViewModel);
            Add(editTagsViewModel);
        }
    }
}
