using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Projections;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Keeps the song count of the recently added collection current by re-querying the database
    /// when songs are created or deleted.
    /// </summary>
    internal class RecentlyAddedCollectionViewModel : ReadOnlyCollectionViewModel
    {
        private readonly Messenger _messenger;
        private readonly ActionThrottlerContainer _actionThrottlerContainer = new ActionThrottlerContainer(false);
        private readonly ActionThrottler _updateSongCountThrottler;

        private int _songsCount;
        /// <summary>
        /// Static, so a newly loaded instance can show the last known count from any instance
        /// before its own refresh finishes.
        /// </summary>
        private static int _songsCountShared;
        
        public RecentlyAddedCollectionViewModel(CollectionInfo collectionInfo, ICollectionManager collectionManager, ScopedMessenger localMessenger, Messenger messenger) : base(collectionInfo, collectionManager, localMessenger)
        {
            // Bursts of create or delete messages within half a second collapse into one database
            // count.
            _updateSongCountThrottler = _actionThrottlerContainer.Create(TimeSpan.FromSeconds(.5));
            _messenger = messenger;
            CollectionType = CollectionType.RecentlyAdded;
            SetSongsCount(GetSongsCount());
        }

        public void SetupMessageHandlers()
        {
            // Let actions from others know to update count from database
            _updateSongCountThrottler.Run(RefreshSongsCount);

            _messenger.Messages<SongsCreatedMessage>()
                .TakeUntil(Unloaded)
                .ObserveOnDispatcher()
                .Subscribe(msg => _updateSongCountThrottler.Run(RefreshSongsCount));

            _messenger.Messages<SongsDeletedMessage>()
                .TakeUntil(Unloaded)
                .ObserveOnDispatcher()
                .Subscribe(msg => _updateSongCountThrottler.Run(RefreshSongsCount));
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            SetupMessageHandlers();

            SetSongsCount(_songsCountShared);
            // Throttled refreshes queued above only run once the container is started here.
            _actionThrottlerContainer.StartAll();
        }

        protected override void OnViewUnloaded()
        {
            base.OnViewUnloaded();
            _actionThrottlerContainer.StopAll();
        }

        async Task RefreshSongsCount()
        {
            // The count query runs off the UI thread; the result is set after the await on the
            // captured context.
            SetSongsCount(await Task.Run(() => GetSongsCount()));
        }

        private int GetSongsCount()
        {
            return _collectionManager.GetSongsRecentlyAddedCount(LibraryTypes.IxleLia);
        }

        private void SetSongsCount(int value)
        {
            _songsCountShared = value;

            // Raises a change only when the value differs, while the shared count is always
            // updated.
            if (_songsCount != value)
            {
                _songsCount = value;
                RaisePropertyChanged(nameof(SongsCount));
            }
        }

        public override int SongsCount => _songsCount;
    }
}
