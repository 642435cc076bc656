/*
 * Drives the library's collection list and a single collection's view model against the real
 * database and messenger. Each step that writes waits either for the message the write publishes,
 * through Next, or for the serial database queue to drain, through WaitForDatabaseWrites. Only
 * then does it read back through CollectionManager or a refreshed list. The first test covers
 * create, rename, reorder and delete; the second adds songs to a collection and removes them
 * again.
 */
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.UI.ViewModels;
using IxleLia.UI.ViewModels.MusicLibraries;
using Xunit;

namespace IxleLia.Tests.Library
{
    [Collection("Startup")]
    public class CollectionTests : LibraryFixture
    {
        [Fact]
        public async Task Collections_are_created_renamed_reordered_and_deleted_from_the_library_list()
        {
            var library = new IxleLiaLibraryViewModel(CollectionManager, new ScopedMessenger(), Messenger, null, null);

            // Next subscribes before running the action, so the LibraryChangedMessage from
            // creating the collection cannot be missed; the list is refreshed only after the
            // message arrives.
            Next(Messenger.Messages<LibraryChangedMessage>(), library.HandleCreateCollection);
            await library.RefreshCollections();
            Next(Messenger.Messages<LibraryChangedMessage>(), library.HandleCreateCollection);
            await library.RefreshCollections();

            // "Recently Added" comes first, and both new collections get the default name. They
            // are listed in creation order, which the Sequence check below confirms.
            Assert.Equal(new[] { "Recently Added", EditableMusicLibraryViewModel.NewCollectionName, EditableMusicLibraryViewModel.NewCollectionName },
                library.Collections.Select(c => c.Name));
            var first = (EditableCollectionViewModel)library.Collections[1];
            var second = (EditableCollectionViewModel)library.Collections[2];
            Assert.True(first.Sequence < second.Sequence);

            second.StartRename();
            // The padding is expected to be trimmed, so the stored name reads "Peak time".
            second.EditName = "  Peak time ";
            Next(Messenger.Messages<LibraryChangedMessage>(), second.CommitRename);
            Assert.Equal("Peak time", CollectionManager.GetCollectionInfo(second.CollectionInfo.Id).Name);

            // What the list's drop handler saves after the user drags "Peak time" above the other.
            second.Sequence = 0;
            first.Sequence = 1;
            // Both infos are saved with their swapped Sequence values. After the refresh the list
            // follows Sequence, so "Peak time" moves ahead while "Recently Added" stays first.
            CollectionManager.UpdateCollections(new[] { second.CollectionInfo, first.CollectionInfo });
            await library.RefreshCollections();
            Assert.Equal(new[] { "Recently Added", "Peak time", EditableMusicLibraryViewModel.NewCollectionName }, library.Collections.Select(c => c.Name));

            // Deletes the collection that still has the default name.
            CollectionManager.DeleteCollection(first.CollectionInfo.Id);
            await library.RefreshCollections();
            Assert.Equal(new[] { "Recently Added", "Peak time" }, library.Collections.Select(c => c.Name));
        }

        [Fact]
        public void Songs_added_to_a_collection_can_be_taken_out_again_and_stay_in_the_library()
        {
            var files = SaveSongs(new[] { CreateFile("a.mp3"), CreateFile("b.mp3") });
            var collectionId = CollectionManager.AddCollection("Party", LibraryTypes.IxleLia, 0);
            var collection = new CollectionViewModel(CollectionManager.GetCollectionInfo(collectionId), CollectionManager, new ScopedMessenger());

            // The filter on this collection's id keeps other collections' messages from ending the
            // wait. The drain after it makes sure the queued write has finished before counting.
            Next(Messenger.Messages<CollectionChangedMessage>().Where(m => m.CollectionId == collectionId), () => collection.AddSongs(files));
            WaitForDatabaseWrites();
            Assert.Equal(2, CollectionManager.GetSongCount(collectionId));

            // Nothing signals this removal, but writes run one at a time, so the drain that
            // follows comes after it.
            collection.RemoveSongs(files.Take(1));
            WaitForDatabaseWrites();

            Assert.Equal(new[] { files[1].FullPath }, FilesInCollection(collectionId));
            // Taking songs out of a collection leaves both of them in the library root.
            Assert.Equal(files.Select(f => f.FullPath), FilesInCollection(LibraryRootId));
        }
    }
}
