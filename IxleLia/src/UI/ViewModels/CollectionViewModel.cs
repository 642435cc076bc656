/*
 * A collection in the library list. Selecting it tells the page (local messenger) which songs
 * to show; songs dropped on it are added to it, songs moved away are removed. The song count is
 * read from the database when the view loads and after each change made here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxleLia.Domain;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Projections;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    public class CollectionViewModel : ViewModel, IListViewItemViewModel
    {
        protected readonly ICollectionManager _collectionManager;
        protected readonly ScopedMessenger _localMessenger;
        private bool _isSelected;
        private int _songsCount;

        public CollectionViewModel(CollectionInfo collectionInfo, ICollectionManager collectionManager, ScopedMessenger localMessenger)
        {
            CollectionInfo = collectionInfo;
            _collectionManager = collectionManager;
            _localMessenger = localMessenger;
            CollectionType = CollectionType.Regular;
        }

        public CollectionInfo CollectionInfo { get; }

        public virtual string Name => CollectionInfo.Name;

        /// <summary>
        /// The position in the library list; the list's drop handler renumbers it after a
        /// re-order and saves it through CollectionInfo.
        /// </summary>
        public int Sequence
        {
            get { return CollectionInfo.Sequence; }
            set { CollectionInfo.Sequence = value; }
        }

        public CollectionType CollectionType { get; protected set; }

        public virtual bool IsEditable => true;

        /// <summary>
        /// Smart collections are filled by a rule (recently added, energy range), not by songs
        /// dropped on them.
        /// </summary>
        public bool IsSmartCollection => CollectionType != CollectionType.Regular;

        public virtual int SongsCount => _songsCount;

        public bool IsPlaylist => true;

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
                if (value)
                {
                    _localMessenger.Publish(CreateSelectionMessage());
                }
            }
        }

        public void AddSongs(IEnumerable<QueuedFile> songs)
        {
            var files = songs.ToList();
            RunDatabaseUpdate(() => _collectionManager.AddToCollection(files, CollectionInfo.Id));
        }

        public void RemoveSongs(IEnumerable<QueuedFile> songs)
        {
            var files = songs.ToList();
            RunDatabaseUpdate(() => _collectionManager.RemoveFromCollection(files, CollectionInfo.Id));
        }

        protected virtual SelectedCollectionChangedMessage CreateSelectionMessage()
        {
            return new SelectedCollectionChangedMessage
            {
                CollectionId = CollectionInfo.Id,
                CollectionType = CollectionType,
                LibraryType = CollectionInfo.LibraryType,
                IsSelectionEditable = IsEditable
            };
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            RefreshCollectionSongsCount();
        }

        private void RunDatabaseUpdate(System.Action update)
        {
            Task.Factory.StartNew(update, CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Tracing.TraceHandledError("Could not change the songs of collection " + Name, t.Exception);
                    }

                    RefreshCollectionSongsCount();
                }, TaskScheduler.Default);
        }

        private void RefreshCollectionSongsCount()
        {
            // Smart collections have no members of their own; they count their songs themselves.
            if (IsSmartCollection)
            {
                return;
            }

            Task.Run(() => _collectionManager.GetSongCount(CollectionInfo.Id)).ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion && t.Result != _songsCount)
                {
                    _songsCount = t.Result;
                    RaisePropertyChanged(nameof(SongsCount));
                }
            }, TaskScheduler.Default);
        }
    }
}
