/*
 * The parts of the Analyze & Browse page, in display order: the library list, the add button,
 * the search box, the Camelot wheel, the results and the track player. They share the page's
 * lifetime scope and so its ScopedMessenger, on which the list announces the selected collection
 * and the search box its text.
 */
namespace IxleLia.UI.ViewModels
{
    internal class AnalyzeViewModelParts : ViewModelParts
    {
        public AnalyzeViewModelParts(MusicLibraryListViewModel musicLibraryListViewModel, AddFilesAndFoldersViewModel addFilesAndFoldersViewModel,
            SearchBoxViewModel searchBoxViewModel, CamelotWheelSearchViewModel camelotWheelSearchViewModel, SearchResultsAnalyzeViewModel searchResultsViewModel,
            SongAudioViewModel songAudioViewModel)
        {
            Add(musicLibraryListViewModel);
            Add(addFilesAndFoldersViewModel);
            Add(searchBoxViewModel);
            Add(camelotWheelSearchViewModel);
            Add(searchResultsViewModel);
            Add(songAudioViewModel);
        }
    }
}
