/*
 * A music library in the library list (tree node and list item): selecting it shows the whole
 * library, its collections are listed below it in their stored order. RefreshCollections reads
 * the collections again, keeping the items (and their selection) of those still there.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Projections;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels.MusicLibraries
{
    internal abstract class MusicLibraryViewModel : ViewModel, IListViewItemViewModel, ITreeViewItemViewModel
    {
        /// <summary>
        /// Shared with subclasses, which use them to create, delete and build collection view
        /// models.
        /// </summary>
        protected readonly ICollectionManager _collectionManager;
        protected readonly ScopedMessenger _localMessenger;
        private bool _isSelected;
        private bool _isExpanded;

        protected MusicLibraryViewModel(LibraryTypes libraryType, string name, ICollectionManager collectionManager, ScopedMessenger localMessenger)
        {
            LibraryType = libraryType;
            Name = name;
            _collectionManager = collectionManager;
            _localMessenger = localMessenger;
            Collections = new ObservableCollection<CollectionViewModel>();
        }

        public LibraryTypes LibraryType { get; }

        public string Name { get; }

        public ObservableCollection<CollectionViewModel> Collections { get; }

        /// <summary>
        /// Computed on every read and never stored; views learn that it changed through
        /// RefreshContextCommands. If more than one collection is selected, the first one wins.
        /// </summary>
        public CollectionViewModel SelectedCollection => Collections.FirstOrDefault(c => c.IsSelected);

        public bool IsCollectionSelected => SelectedCollection != null;

        /// <summary>
        /// Whether the songs of the whole library can be deleted or added to.
        /// </summary>
        public virtual bool IsEditable => false;

        public bool IsPlaylist => false;

        public bool IsAnalysisQueue => false;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
                // Only selecting publishes; the message marks the whole library as selected and
                // reports its editability through IsEditable.
                if (value)
                {
                    _localMessenger.Publish(new SelectedCollectionChangedMessage
                    {
                        CollectionType = CollectionType.Regular,
                        LibraryType = LibraryType,
                        IsEntireLibrarySelected = true,
                        IsSelectionEditable = IsEditable
                    });
                }
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetValue(() => IsExpanded, ref _isExpanded, value); }
        }

        /// <summary>
        /// Announces again what depends on the selected collection (the commands' enabled state).
        /// </summary>
        public virtual void RefreshContextCommands()
        {
            RaisePropertyChanged(nameof(SelectedCollection));
            RaisePropertyChanged(nameof(IsCollectionSelected));
        }

        public async Task RefreshCollections()
        {
            // The root collection and any collection of another library type are filtered out, so
            // only the library's own collections are listed below it.
            var rootCollectionId = _collectionManager.GetLibraryRootCollectionId(LibraryType);
            var infos = (await _collectionManager.GetCollectionInfos(LibraryType))
                .Where(c => c.LibraryType == LibraryType && c.Id != rootCollectionId)
                .ToList();

            // Indexes the current items by id to reuse them; ToDictionary throws if two items
            // share an id, so ids in Collections must be distinct, fixed collections included.
            var existing = Collections.ToDictionary(c => c.CollectionInfo.Id);
            // Fixed collections come first, and as the same instances each time their selection
            // carries over.
            var collections = new List<CollectionViewModel>(CreateFixedCollections());
            foreach (var info in infos)
            {
                // An item is reused only when both the id and the name still match, updating its
                // Sequence; a collection renamed from "Set 1" to "Set 2" gets a new view model and
                // so loses its selection.
                if (existing.TryGetValue(info.Id, out var collection) && collection.Name == info.Name)
                {
                    collection.Sequence = info.Sequence;
                    collections.Add(collection);
                }
                else
                {
                    collections.Add(CreateCollectionViewModel(info));
                }
            }

            // If the new list matches the current one item for item, Collections is left alone, so
            // the bound list is not cleared and refilled; any difference, even in order alone,
            // rebuilds it.
            if (!collections.SequenceEqual(Collections))
            {
                Collections.Clear();
                foreach (var collection in collections)
                {
                    Collections.Add(collection);
                }
            }

            // Runs even when nothing changed, so the commands' enabled state always matches the
            // current selection.
            RefreshContextCommands();
        }

        /// <summary>
        /// The rule-based collections listed before the stored ones; the same instances each time.
        /// </summary>
        protected virtual IEnumerable<CollectionViewModel> CreateFixedCollections()
        {
            // By default a library has no rule-based collections.
            return Enumerable.Empty<CollectionViewModel>();
        }

        /// <summary>
        /// Each subclass picks the view model type its stored collections get.
        /// </summary>
        protected abstract CollectionViewModel CreateCollectionViewModel(CollectionInfo collectionInfo);
    }
}
