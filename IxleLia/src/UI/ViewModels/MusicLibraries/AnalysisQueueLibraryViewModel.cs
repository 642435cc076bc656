/*
 * The analysis queue as an entry of the library list: selecting it shows the queued files, and
 * it shows how many files are still waiting.
 */
using IxleLia.Data;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels.MusicLibraries
{
    internal class AnalysisQueueLibraryViewModel : ViewModel, IListViewItemViewModel, ITreeViewItemViewModel
    {
        private readonly ScopedMessenger _localMessenger;
        private readonly IAnalysisQueueService _analysisQueueService;
        private bool _isSelected;
        private bool _isExpanded;

        public AnalysisQueueLibraryViewModel(ScopedMessenger localMessenger, IAnalysisQueueService analysisQueueService)
        {
            _localMessenger = localMessenger;
            _analysisQueueService = analysisQueueService;
            // The count lives in the service, so the service's event is turned into a change
            // notification for QueuedFileCount, which makes the view read it again.
            _analysisQueueService.QueueLengthChanged += (sender, e) => RaisePropertyChanged(nameof(QueuedFileCount));
        }

        public string Name => "Analysis Queue";

        public int QueuedFileCount => _analysisQueueService.QueuedFileCount;

        public bool IsPlaylist => false;

        public bool IsAnalysisQueue => true;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // An unchanged value returns early, so setting the same selection again raises
                // nothing and publishes nothing.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
                // Only selecting publishes a message; deselecting just updates the property.
                if (value)
                {
                    // The queue is marked by IsAnalysisSelected, with a regular collection type
                    // and the program's own library type; unlike a read-only library, its
                    // selection is always reported as editable.
                    _localMessenger.Publish(new SelectedCollectionChangedMessage
                    {
                        CollectionType = CollectionType.Regular,
                        IsAnalysisSelected = true,
                        IsSelectionEditable = true,
                        LibraryType = LibraryTypes.IxleLia
                    });
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetValue(() => IsExpanded, ref _isExpanded, value); }
        }
    }
}
