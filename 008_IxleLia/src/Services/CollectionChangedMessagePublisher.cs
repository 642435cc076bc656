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
            // The checks compare exact runtime types, so a subclass or proxy of
            // SongCollectionMembership or Song matches neither branch and publishes nothing.
            var type = e.Entity.GetType();
            if (type == typeof(SongCollectionMembership))
			{
                var membership = e.Entity as SongCollectionMembership;
                _messenger.Publish(new CollectionChangedMessage
                {
                    CollectionId = membership.Collection.Id,
                    SongId = membership.Song.ID
                });
            }

            if (type == typeof(Song))
            {
                var song = e.Entity as Song;
                // Every collection holding the song gets its own message, so a song in three
                // collections yields three CollectionChangedMessages before any create, update or
                // delete message.
                foreach (var membership in song.CollectionMemberships)
                {
                    _messenger.Publish(new CollectionChangedMessage
                    {
                        CollectionId = membership.Collection.Id,
                        SongId = membership.Song.ID
                    });
                }
                // Only one of these three blocks can match a given change; any other change type
                // sends just the collection messages.
                if (e.ChangeType == DatabaseChangeType.Added)
                {
                    var message = new SongCreatingMessage
                    {
                        Song = song,
                        SongId = song.ID,
                        FilePath = song.File
                    };
                    _messenger.Publish(message);
                }
                if (e.ChangeType == DatabaseChangeType.Modified)
                {
                    var message = new SongUpdatingMessage
                    {
                        SongId = song.ID,
                        FilePath = song.File
                    };
                    _messenger.Publish(message);
                }
                if (e.ChangeType == DatabaseChangeType.Deleted)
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
