/*
 * Tests import. Traktor NML files and an iTunes plist are generated as strings under the fixture
 * root and read by the program's synchronizer or import view model. The tests then check which
 * collections and song paths end up in the database. The Traktor services are built by hand around
 * the fixture's CollectionManager. The settings' custom collection path and the XDG_MUSIC_DIR
 * variable point the readers at the generated files, and Dispose resets both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using NHibernate;
using IxleLia.Audio.ITunes;
using IxleLia.Audio.Traktor;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Services;
using IxleLia.Services.ProgressReporting;
using IxleLia.Tests.Library;
using IxleLia.UI.ViewModels;
using Xunit;

namespace IxleLia.Tests.Export
{
    /// <summary>
    /// Library files of the other programs, written here, brought into the database. Their songs
    /// are on Windows drives, so the paths read are Windows paths, and the songs go in by path only.
    /// </summary>
    [Collection("Startup")]
    public class LibrarySyncTests : LibraryFixture, IDisposable
    {
        private readonly ISettingsProvider _settings;
        /// <summary>
        /// Captured at construction so Dispose can restore the process's earlier value, including
        /// its absence when it was unset.
        /// </summary>
        private readonly string _previousMusicFolder = Environment.GetEnvironmentVariable("XDG_MUSIC_DIR");

        public LibrarySyncTests()
        {
            _settings = Container.Resolve<ISettingsProvider>();
        }

        private static string Nml(string playlists, params string[] files)
        {
            // DIR "/:Music/:" on VOLUME "C:" is the Traktor form of a folder, which the tests
            // expect back as C:\Music\ followed by the file name.
            var entries = string.Concat(files.Select(f => "<ENTRY TITLE=\"" + f + "\"><LOCATION DIR=\"/:Music/:\" FILE=\"" + f + "\" VOLUME=\"C:\"></LOCATION><INFO></INFO></ENTRY>"));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\" ?><NML VERSION=\"19\"><COLLECTION ENTRIES=\"" + files.Length + "\">" + entries + "</COLLECTION>" +
                   "<PLAYLISTS><NODE TYPE=\"FOLDER\" NAME=\"$ROOT\"><SUBNODES COUNT=\"1\">" + playlists + "</SUBNODES></NODE></PLAYLISTS></NML>";
        }

        private static string Playlist(string name, string uuid, params string[] files)
        {
            // A playlist entry names its song by volume, directory and file joined in Traktor
            // form, and this must match an ENTRY in the collection. The UUID identifies the
            // playlist, so reusing it under a new name tests a rename.
            var entries = string.Concat(files.Select(f => "<ENTRY><PRIMARYKEY TYPE=\"TRACK\" KEY=\"C:/:Music/:" + f + "\"></PRIMARYKEY></ENTRY>"));
            return "<NODE TYPE=\"PLAYLIST\" NAME=\"" + name + "\"><PLAYLIST ENTRIES=\"" + files.Length + "\" TYPE=\"LIST\" UUID=\"" + uuid + "\">" + entries + "</PLAYLIST></NODE>";
        }

        private IList<string> FilesIn(string collectionName)
        {
            // Single fails if no Traktor collection has this name, or if more than one does.
            var collection = CollectionManager.GetCollections(LibraryTypes.Traktor).Result.Single(c => c.Name == collectionName);
            return FilesInCollection(collection.Id);
        }

        /// <summary>
        /// Built by hand where the container's parts need WPF (the dialog service) or the tag
        /// manager's presenter: the songs' tags are not read, they go in by path.
        /// </summary>
        private TraktorLibrarySynchronizer CreateTraktorSynchronizer()
        {
            var library = CreateTraktorLibrary();
            // The analysis task provider is given only the CollectionManager, enough for songs
            // added by path.
            var queue = new ImportThirdPartySongsQueueService(new FileAnalysisTaskProvider(null, null, CollectionManager, null, null));
            return new TraktorLibrarySynchronizer(CollectionManager, Container.Resolve<ISongManager>(), Container.Resolve<Lazy<ISessionFactory>>(), Messenger,
                queue, library, new TraktorSynchronizeProgressReporter(library));
        }

        private TraktorLibraryService CreateTraktorLibrary()
        {
            var reader = new TraktorCollectionXmlFileReader(_settings);
            var xDocReader = new TraktorXDocReader();
            var writer = new TraktorXmlFileWriter(reader, new TraktorCuePointElementBuilder(), new TraktorBeatGridService(xDocReader), xDocReader, null, _settings);
            // The reader takes its file from the settings' custom location, which each test sets
            // before building the library.
            return new TraktorLibraryService(_settings, reader, CollectionManager, Container.Resolve<ISupportedFilesService>(), writer);
        }

        [Fact]
        public void Reading_a_Traktor_library_reports_the_share_of_its_file_read_in_percent()
        {
            var collectionFile = Path.Combine(Root, "collection.nml");
            // Only the file's size matters here: 10000 bytes.
            File.WriteAllText(collectionFile, new string(' ', 10000));
            _settings.TraktorCustomFileLocation = collectionFile;
            var step = new ReadThirdPartyLibraryProgressStep(CreateTraktorLibrary(), 1, "Reading Traktor Library");

            // Four songs of 500 bytes each are a fifth of the file.
            step.IncrementProgress(4);

            // 2000 of 10000 bytes is 20 percent.
            Assert.Equal(20, step.Progress);
        }

        [Fact]
        public void A_Traktor_collection_changed_on_disk_is_synced_into_the_database()
        {
            var collectionFile = Path.Combine(Root, "collection.nml");
            // First state: "Warm up" (u1) holds a.mp3, "_LOOPS" (u2) is empty, and the collection
            // holds a, b and d.
            File.WriteAllText(collectionFile, Nml(Playlist("Warm up", "u1", "a.mp3") + Playlist("_LOOPS", "u2"), "a.mp3", "b.mp3", "d.mp3"));
            _settings.TraktorCustomFileLocation = collectionFile;
            var errors = new List<ErrorImportingThirdPartyLibraryMessage>();
            var synchronizer = CreateTraktorSynchronizer();

            // Disposing the subscription after both syncs stops error collection before the final
            // checks.
            using (Messenger.Messages<ErrorImportingThirdPartyLibraryMessage>().Subscribe(errors.Add))
            {
                // Wait returns false at the 60 s timeout, so a stalled sync fails here instead of
                // hanging.
                Assert.True(synchronizer.Synchronize().Wait(TimeSpan.FromSeconds(60)));

                // "_LOOPS" is not turned into a collection.
                Assert.Equal(new[] { "Warm up" }, CollectionManager.GetCollections(LibraryTypes.Traktor).Result.Select(c => c.Name));
                Assert.Equal(new[] { @"C:\Music\a.mp3" }, FilesIn("Warm up"));
                // Songs in no playlist, here b and d, go to the Traktor root collection; a.mp3
                // appears only in its playlist.
                Assert.Equal(new[] { @"C:\Music\b.mp3", @"C:\Music\d.mp3" }, FilesInCollection(CollectionManager.GetLibraryRootCollectionId(LibraryTypes.Traktor)));

                // The user also keeps d.mp3 in this program's own library.
                Assert.True(CollectionManager.TryGetSongByFileName(@"C:\Music\d.mp3", out var kept));
                // Placing d.mp3 in this program's library root must keep it once Traktor drops it.
                CollectionManager.AddToCollection(new[] { new QueuedFile(kept, true) }, LibraryRootId);

                // Second state: u1 is renamed "Warm up (new)" and now holds b and c, "Peak" (u3)
                // is new, and a and d leave the collection.
                File.WriteAllText(collectionFile, Nml(Playlist("Warm up (new)", "u1", "b.mp3", "c.mp3") + Playlist("Peak", "u3", "c.mp3"), "b.mp3", "c.mp3"));
                Assert.True(synchronizer.Synchronize().Wait(TimeSpan.FromSeconds(60)));
            }

            Assert.Empty(errors);
            // The renamed playlist is found under its new name with its new contents.
            Assert.Equal(new[] { @"C:\Music\b.mp3", @"C:\Music\c.mp3" }, FilesIn("Warm up (new)"));
            Assert.Equal(new[] { @"C:\Music\c.mp3" }, FilesIn("Peak"));
            // b and c are both in playlists now, so the Traktor root is left empty.
            Assert.Empty(FilesInCollection(CollectionManager.GetLibraryRootCollectionId(LibraryTypes.Traktor)));
            // a.mp3 left Traktor and is in no other collection, so it must be gone from the songs.
            Assert.DoesNotContain(CollectionManager.GetSongs(null).Result, s => s.File == @"C:\Music\a.mp3");
            // d.mp3 survives the removal from Traktor through this program's own library root.
            Assert.Equal(new[] { @"C:\Music\d.mp3" }, FilesInCollection(LibraryRootId));
        }

        [Fact]
        public void Playlists_chosen_from_an_iTunes_library_become_collections_and_their_songs_go_to_analysis()
        {
            var musicFolder = Path.Combine(Root, "Music");
            Directory.CreateDirectory(Path.Combine(musicFolder, "iTunes"));
            // With the variable pointing here, the service is expected to find the library file in
            // the iTunes subfolder.
            Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", musicFolder);
            File.WriteAllText(Path.Combine(musicFolder, "iTunes", "iTunes Music Library.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>Major Version</key><integer>1</integer>" +
                "<key>Tracks</key><dict>" + Track(1, "a.mp3") + Track(2, "b%20c.mp3") + Track(3, "d.mp3") + "</dict>" +
                "<key>Playlists</key><array>" + ITunesPlaylist("Library", 10, "<key>Master</key><true/>", 1, 2, 3) +
                ITunesPlaylist("Music", 11, "<key>Distinguished Kind</key><integer>4</integer>", 1, 2, 3) +
                ITunesPlaylist("Warm up", 12, "", 1, 2) + ITunesPlaylist("Peak\u0001", 13, "", 2, 3) + "</array></dict></plist>");

            // Playlists are listed from the generated plist. "b%20c.mp3" is URL-encoded and is
            // expected back as "b c.mp3".
            var viewModel = new ITunesImportViewModel(Container.Resolve<ITunesLibraryService>(), CollectionManager, Messenger, null);
            var selected = new List<ITunesPlaylist>();
            ((IItemSelectionTarget)viewModel.PlaylistSelection).RegisterSelectionProvider(() => selected, () => selected.Count, selected.Clear,
                items => selected.AddRange(items.Cast<ITunesPlaylist>()), null);
            // The master "Library" and the "Music" playlist marked with Distinguished Kind are
            // left out, and the control character after "Peak" is stripped.
            Assert.Equal(new[] { "Warm up", "Peak" }, viewModel.ITunesPlaylists.Select(p => p.Name));
            viewModel.PlaylistSelection.AddRange(viewModel.ITunesPlaylists);

            // The test reads the AnalyseNewAudioFilesMessage that Next returns for the import.
            var message = Next(Messenger.Messages<AnalyseNewAudioFilesMessage>(), viewModel.HandleImportPlaylists);

            // The chosen playlists become collections of this program's own library type.
            var collections = CollectionManager.GetCollections(LibraryTypes.IxleLia).Result;
            var warmUp = collections.Single(c => c.Name == "Warm up").Id;
            var peak = collections.Single(c => c.Name == "Peak").Id;
            // Every song in a chosen playlist is sent for analysis once, by Windows path.
            Assert.Equal(new[] { @"C:\Music\a.mp3", @"C:\Music\b c.mp3", @"C:\Music\d.mp3" }, message.FileNamesAndCollections.Keys.OrderBy(k => k));
            // A song in several playlists maps to each of their collection ids, in playlist order.
            Assert.Equal(new[] { warmUp, peak }, message.FileNamesAndCollections[@"C:\Music\b c.mp3"]);
            Assert.Equal(new[] { peak }, message.FileNamesAndCollections[@"C:\Music\d.mp3"]);
        }

        private static string Track(int id, string file)
        {
            // A plist track is keyed by its ID, and its Location is a file URL on drive C.
            return "<key>" + id + "</key><dict><key>Track ID</key><integer>" + id + "</integer><key>Location</key><string>file://localhost/C:/Music/" + file + "</string></dict>";
        }

        private static string ITunesPlaylist(string name, int id, string extra, params int[] trackIds)
        {
            var items = string.Concat(trackIds.Select(t => "<dict><key>Track ID</key><integer>" + t + "</integer></dict>"));
            // extra is inserted as is, so a caller can mark a playlist as master or special. The
            // persistent ID is "P" followed by the id.
            return "<dict><key>Name</key><string>" + name + "</string>" + extra + "<key>Playlist ID</key><integer>" + id + "</integer>" +
                   "<key>Playlist Persistent ID</key><string>P" + id + "</string><key>Playlist Items</key><array>" + items + "</array></dict>";
        }

        public new void Dispose()
        {
            _settings.TraktorCustomFileLocation = null;
            Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", _previousMusicFolder);
            base.Dispose();
        }
    }
}
