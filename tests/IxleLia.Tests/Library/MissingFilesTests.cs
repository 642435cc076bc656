/*
 * Checks the missing files service: logging songs whose files are gone, resolving them by a new
 * folder, and resolving them by deleting. The scan is built here from
 * CollectionManager.EnumerateAllSongs and File.Exists and handed to LogMissingFiles. Resolving by
 * folder is expected to update the song's path and drop the entry; resolving by deleting removes
 * the song and publishes a LibraryChangedMessage.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Messages;
using IxleLia.Services;
using Xunit;

namespace IxleLia.Tests.Library
{
    [Collection("Startup")]
    public class MissingFilesTests : LibraryFixture
    {
        /// <summary>
        /// The scan is the one the scan command's handler runs (that handler and the dialog it
        /// opens need the WPF dialog service, which Mono cannot load).
        /// </summary>
        [Fact]
        public void A_moved_file_is_found_by_the_scan_and_resolved_by_its_new_folder()
        {
            var oldPath = CreateFile("Old", "Moby - Porcelain.mp3");
            var present = CreateFile("Old", "Intro.mp3");
            // The first saved file is the one that gets moved; the second stays in place, so the
            // scan must find exactly one file.
            var song = SaveSongs(new[] { oldPath, present })[0].Song;
            var newFolder = Path.Combine(Root, "New");
            // The new path lies one folder below the folder given to the resolver, so the lookup
            // has to search below its top level and match by file name.
            var newPath = Path.Combine(newFolder, "Moby", "Moby - Porcelain.mp3");
            Directory.CreateDirectory(Path.GetDirectoryName(newPath));
            File.Move(oldPath, newPath);
            var missingFilesService = Container.Resolve<IMissingFilesService>();

            // The projection copies only the id, path and title that the missing file entry needs.
            var missingFiles = CollectionManager.EnumerateAllSongs(1000, s => new Song { ID = s.ID, File = s.File, SongName = s.SongName })
                .Where(s => !File.Exists(s.File))
                .Select(s => new MissingFile { FileName = s.File, SongName = s.SongName, SongId = s.ID })
                .ToList();
            missingFilesService.LogMissingFiles(missingFiles);
            // The same list is logged twice, and a single entry is expected, so logging a song
            // again does not add a second entry.
            missingFilesService.LogMissingFiles(missingFiles);

            var missing = Assert.Single(missingFilesService.MissingFiles);
            Assert.Equal(song.ID, missing.SongId);

            // The result is the number of entries resolved, here the one moved file.
            Assert.Equal(1, missingFilesService.ResolveBySpecifyingNewFolder(missingFilesService.MissingFiles.ToList(), newFolder).Result);

            Assert.Equal(newPath, CollectionManager.GetSong(song.ID).File);
            Assert.Empty(missingFilesService.MissingFiles);
        }

        [Fact]
        public void Files_not_in_the_new_folder_stay_missing_and_deleting_removes_their_songs()
        {
            var path = CreateFile("Old", "Intro.mp3");
            var song = SaveSongs(new[] { path })[0].Song;
            File.Delete(path);
            var missingFilesService = Container.Resolve<IMissingFilesService>();
            missingFilesService.LogMissingFiles(new[] { new MissingFile { FileName = path, SongName = song.SongName, SongId = song.ID } });

            // The file was deleted, not moved, so looking in its old folder finds nothing: the
            // count is 0 and the entry stays.
            Assert.Equal(0, missingFilesService.ResolveBySpecifyingNewFolder(missingFilesService.MissingFiles.ToList(), Path.Combine(Root, "Old")).Result);
            Assert.Single(missingFilesService.MissingFiles);

            // Waits for the LibraryChangedMessage, which shows the deletion has reached the
            // library.
            Next(Messenger.Messages<LibraryChangedMessage>(), () => missingFilesService.ResolveByDeleting(missingFilesService.MissingFiles.ToList()));

            Assert.Empty(missingFilesService.MissingFiles);
            Assert.Null(CollectionManager.GetSong(song.ID));
        }
    }
}
