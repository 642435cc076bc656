/*
 * Checks three ways songs leave the database: deletion from the library by song id, removal from
 * the library root collection, and clearing the whole database. Each test saves songs through the
 * fixture, waits for a SongsDeletedMessage or for the serial write queue, and then reads back
 * through CollectionManager.
 */
using System.Linq;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Messages;
using Xunit;

namespace IxleLia.Tests.Library
{
    [Collection("Startup")]
    public class DeleteSongTests : LibraryFixture
    {
        [Fact]
        public void A_song_deleted_from_the_library_leaves_it_and_all_its_collections()
        {
            var files = SaveSongs(new[] { CreateFile("a.mp3"), CreateFile("b.mp3") });
            var collectionId = CollectionManager.AddCollection("Party", LibraryTypes.IxleLia, 0);
            CollectionManager.AddToCollection(files, collectionId);
            // The song id is known only after SaveSongs has stored the file.
            var deleted = files[0].Song.ID;

            // The returned task is waited on inside the action, and Next then also waits for the
            // SongsDeletedMessage.
            Next(Messenger.Messages<SongsDeletedMessage>(), () => CollectionManager.RemoveSongsFromLibrary(new[] { deleted }, LibraryTypes.IxleLia).Wait());

            Assert.Null(CollectionManager.GetSong(deleted));
            Assert.Equal(new[] { files[1].FullPath }, FilesInCollection(LibraryRootId));
            // The deleted song is gone from the collection as well as from the root.
            Assert.Equal(new[] { files[1].FullPath }, FilesInCollection(collectionId));
        }

        [Fact]
        public void Songs_taken_out_of_the_library_and_in_no_other_collection_are_deleted()
        {
            var files = SaveSongs(new[] { CreateFile("a.mp3") });

            // A file still waiting for analysis has no song yet.
            CollectionManager.RemoveFromCollection(files.Append(new QueuedFile(CreateFile("b.mp3"))), LibraryRootId);
            WaitForDatabaseWrites();

            // The song that was only in the root is deleted. The song-less queued file in the same
            // call must not make the call fail.
            Assert.Null(CollectionManager.GetSong(files[0].Song.ID));
        }

        [Fact]
        public void Clearing_the_database_removes_every_song_and_collection()
        {
            var files = SaveSongs(new[] { CreateFile("a.mp3") });
            CollectionManager.AddToCollection(files, CollectionManager.AddCollection("Party", LibraryTypes.IxleLia, 0));

            CollectionManager.ClearDatabase();

            // A null collection counts across all songs; none are left.
            Assert.Equal(0, CollectionManager.GetSongCount(null));
            // Result blocks until the collection query ends; no collection remains.
            Assert.Empty(CollectionManager.GetCollections(null, false, true).Result);
        }
    }
}
