using System.Linq;
using IxleLia.Data;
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
            var deleted = files[0].Song.ID;

            Next(Messenger.Messages<SongsDeletedMessage>(), () => CollectionManager.RemoveSongsFromLibrary(new[] { deleted }, LibraryTypes.IxleLia).Wait());

            Assert.Null(CollectionManager.GetSong(deleted));
            Assert.Equal(new[] { files[1].FullPath }, FilesInCollection(LibraryRootId));
            Assert.Equal(new[] { files[1].FullPath }, FilesInCollection(collectionId));
        }
    }
}
