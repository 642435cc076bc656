using Autofac;
using IxleLia.Data;
using IxleLia.Data.Database;
using IxleLia.Framework;
using IxleLia.UI.ViewModels;

namespace IxleLia.Services
{
	/// <summary>
	/// Autofac calls Start once the container is built, so the listener is hooked up without any
	/// other code asking for this publisher.
	/// </summary>
	public class CollectionChangedMessagePublisher : IStartable
	{
		private readonly Messenger _messenger;
		private readonly DatabaseChangedListener _listener;

		public CollectionChangedMessagePublisher(Messenger messenger, DatabaseChangedListener listener)
		{
			_messenger = messenger;
			_listener = listener;
		}

		public void Start()
		{
			_listener.DatabaseChanged += HandleDatabaseChanged;
		}

		private void HandleDatabaseChanged(object sender, DatabaseChangedEventArgs e)
		{
            // Type tests, not exact types, so NHibernate proxies of the entities match too.
            if (e.Entity is SongCollectionMembership membership)
			{
                _messenger.Publish(new CollectionChangedMessage
                {
                    CollectionId = membership.Collection.Id,
                    SongId = membership.Song.ID
                });
            }

            if (e.Entity is Song song)
            {
                // Every collection holding the song gets its own message, so a song in three
                // collections yields three CollectionChangedMessages before any create, update or
                // delete message.
                foreach (var songMembership in song.CollectionMemberships)
                {
                    _messenger.Publish(new CollectionChangedMessage
                    {
                        CollectionId = songMembership.Collection.Id,
                        SongId = songMembership.Song.ID
                    });
                }
                // Only one of these three blocks can match a given change; any other change type
                // sends just the collection messages.
                if (e.ChangeType == DatabaseChangeType.Insert)
                {
                    var message = new SongCreatingMessage
                    {
                        Song = song,
                        SongId = song.ID,
                        FilePath = song.File
                    };
                    _messenger.Publish(message);
                }
                if (e.ChangeType == DatabaseChangeType.Update)
                {
                    var message = new SongUpdatingMessage
                    {
                        SongId = song.ID,
                        FilePath = song.File
                    };
                    _messenger.Publish(message);
                }
                if (e.ChangeType == DatabaseChangeType.Delete)
                {
                    var message = new Messages.SongDeletingMessage
                    {
                        SongId = song.ID,
                        FilePath = song.File
                    };
                    _messenger.Publish(message);
                }
            }
        }
	}
}
