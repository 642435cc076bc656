/*
 * Checks that adding a folder hands its audio files to the analysis queue, and that saving them
 * puts each song into the library root once. The folder step runs against a RecordingQueue, so the
 * test sees the exact list passed on. The save step then goes through the fixture's SaveSongs, as
 * the queue would after analysis.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.Collections;
using IxleLia.Services;
using Autofac;
using Xunit;

namespace IxleLia.Tests.Library
{
    [Collection("Startup")]
    public class AddFilesTests : LibraryFixture
    {
        [Fact]
        public void A_folder_adds_its_audio_files_to_the_library_root()
        {
            var first = CreateFile("Music", "Daft Punk - One More Time.mp3");
            var second = CreateFile("Music", "House", "Intro.wav");
            // The test expects this text file to be left out; only the .mp3 and the .wav in the
            // subfolder reach the queue.
            CreateFile("Music", "notes.txt");
            var queue = new RecordingQueue();

            new AddFilesService(queue, Container.Resolve<ISupportedFilesService>()).AddFolder(System.IO.Path.Combine(Root, "Music"), null);

            var added = Assert.Single(queue.Added);
            // Both sides are sorted, because the order in which files are found is not part of the
            // check.
            Assert.Equal(new[] { first, second }.OrderBy(f => f), added.Files.OrderBy(f => f));
            Assert.Equal(LibraryTypes.IxleLia, added.Library);
            // A null collection id means the files go only to the library root.
            Assert.Null(added.CollectionId);

            SaveSongs(added.Files);

            Assert.Equal(new[] { first, second }.OrderBy(f => f), FilesInCollection(LibraryRootId));
            // Artist and title come from splitting the file name at " - ", since CreateFile writes
            // no audio tags.
            var song = CollectionManager.GetSongsInCollection(LibraryRootId, null).Single(s => s.File == first);
            Assert.Equal("Daft Punk", song.ArtistName);
            Assert.Equal("One More Time", song.SongName);
        }

        [Fact]
        public void A_song_added_again_is_not_doubled_and_joins_the_new_collection()
        {
            var file = CreateFile("Intro.mp3");
            SaveSongs(new[] { file });
            var collectionId = CollectionManager.AddCollection("Warm up", LibraryTypes.IxleLia, 0);

            // The same path is saved again, this time with a collection. The root still holds one
            // copy, and the collection now holds the file.
            SaveSongs(new[] { file }, collectionId);

            Assert.Equal(new[] { file }, FilesInCollection(LibraryRootId));
            Assert.Equal(new[] { file }, FilesInCollection(collectionId));
        }
    }
}
