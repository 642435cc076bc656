/*
 * Runs DatabaseManager against a real SQLite library file. TempDataFolder gives each test an empty
 * data folder, so the first Open() creates a new library. A second Open() in the same test reopens
 * that file the way a restarted program would. Tests work through NHibernate sessions and check
 * raw tables with Dapper on separate connections. They cover schema creation, the configuration
 * cache, entity mapping, proxy equality, change events, and schema migration and refusal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using IxleLia.Data.Database;
using NHibernate;
using Newtonsoft.Json;
using Xunit;

namespace IxleLia.Data.Tests
{
    public class DatabaseManagerTests : TempDataFolder
    {
        /// <summary>
        /// These are the default collection ids, one per library type, that a new library must
        /// contain as its roots.
        /// </summary>
        private static readonly Guid[] RootIds =
        {
            LibraryType.IxleLiaDefaultCollectionId, LibraryType.TraktorDefaultCollectionId,
            LibraryType.ITunesDefaultCollectionId, LibraryType.SeratoDefaultCollectionId
        };

        /// <summary>
        /// Each call builds a new manager and session factory over the same database file.
        /// </summary>
        private static ISessionFactory Open() => new DatabaseManager("10.0.0").GetSessionFactory();

        private static T Scalar<T>(string sql)
        {
            // Uses a fresh connection outside NHibernate, disposed after one statement, so it sees
            // only what sessions have committed.
            using (var connection = new SqliteConnectionProvider().CreateConnection())
                return connection.ExecuteScalar<T>(sql);
        }

        private static void Execute(string sql)
        {
            using (var connection = new SqliteConnectionProvider().CreateConnection())
                connection.Execute(sql);
        }

        /// <summary>
        /// Commits in its own session and transaction and returns the Guid the mapping generated.
        /// </summary>
        private static Guid Save(ISessionFactory factory, Song song)
        {
            using (var session = factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                var id = (Guid)session.Save(song);
                transaction.Commit();
                return id;
            }
        }

        [Fact]
        public void A_new_library_gets_its_schema_the_four_roots_and_a_configuration_cache()
        {
            var factory = Open();

            Assert.True(File.Exists(ApplicationPaths.LANRAVANDatabaseLocation));
            Assert.True(new FileInfo(ApplicationPaths.ConfigurationCacheFile).Length > 0);
            using (var session = factory.OpenSession())
            {
                var roots = session.QueryOver<Collection>().Where(c => c.IsLibrary).List();
                // Both sides are sorted so the check ignores row order.
                Assert.Equal(RootIds.OrderBy(id => id), roots.Select(c => c.Id).OrderBy(id => id));
                Assert.Equal(LibraryTypes.Traktor, roots.Single(c => c.Name == "TraktorRoot").LibraryType);
                Assert.Equal(4, session.QueryOver<LibraryType>().RowCount());
            }
        }

        [Fact]
        public void An_existing_library_is_opened_with_the_cached_configuration()
        {
            var songId = Save(Open(), new Song { File = "/music/a.mp3" });
            var written = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Backdating the cache file lets the test see whether the second Open rewrites it: an
            // unchanged time shows the cached configuration was read as it was.
            File.SetLastWriteTimeUtc(ApplicationPaths.ConfigurationCacheFile, written);

            using (var session = Open().OpenSession())
                Assert.Equal("/music/a.mp3", session.Get<Song>(songId).File);
            Assert.Equal(written, File.GetLastWriteTimeUtc(ApplicationPaths.ConfigurationCacheFile));
        }

        [Fact]
        public void Songs_are_stored_and_found_with_keys_segments_structures_and_collections()
        {
            var factory = Open();
            var eightA = CamelotKey.FromCamelot("8A");
            Guid songId;
            using (var session = factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                // MainKey 8A and SecondKey 8B are A minor and C major, the pair GetMainKeys
                // reports below.
                var song = new Song { File = "/music/Track.mp3", SongName = "Track", MainKey = eightA, SecondKey = CamelotKey.FromCamelot("8B"), IsAnalyzed = true };
                song.AddSongSegment(new SongSegment { EndTime = TimeSpan.FromSeconds(30), KeyResult = eightA, KeyConfidence = 4, Volume = -9 });
                session.Get<Collection>(LibraryType.IxleLiaDefaultCollectionId).AddSong(song);
                songId = (Guid)session.Save(song);
                var structure = new List<SongSegment> { new SongSegment { EndTime = TimeSpan.FromSeconds(30), KeyResult = eightA } };
                session.Save(new SerializedSongStructure { SongId = songId, Data = JsonConvert.SerializeObject(structure) });
                transaction.Commit();
            }

            // The raw column shows that a CamelotKey is stored as its Camelot text.
            Assert.Equal("8A", Scalar<string>("SELECT MainKey FROM Song"));
            using (var session = factory.OpenSession())
            {
                // The query can filter on a CamelotKey because the mapping turns it into the same
                // text as the column.
                var song = session.QueryOver<Song>().Where(s => s.MainKey == eightA).List().Single();
                Assert.Equal(songId, song.ID);
                Assert.Equal(eightA, song.MainKey);
                // Main and second keys are joined by "/" in the chosen notation: 8A gives Am and
                // 8B gives C with sharps.
                Assert.Equal("Am/C", song.GetMainKeys(KeyFormat.Sharps));
                Assert.Equal("8A", song.KeyResultSummary);
                Assert.Equal(eightA, song.Segments.Single().KeyResult);
                Assert.Equal(LibraryType.IxleLiaDefaultCollectionId, song.CollectionMemberships.Single().Collection.Id);
                // The structure is stored as JSON under the song's id, and the round trip must
                // keep each segment's KeyResult.
                var structure = JsonConvert.DeserializeObject<List<SongSegment>>(session.Get<SerializedSongStructure>(songId).Data);
                Assert.Equal(eightA, structure.Single().KeyResult);
            }
        }

        [Fact]
        public void A_song_read_in_two_sessions_or_through_a_proxy_equals_itself()
        {
            var factory = Open();
            var songId = Save(factory, new Song { File = "/music/a.mp3", Artwork = new byte[] { 1, 2, 3 } });
            Song first, second;
            using (var session = factory.OpenSession())
                first = session.Get<Song>(songId);
            using (var session = factory.OpenSession())
                second = session.Get<Song>(songId);
            // DataEquals compares two instances loaded in different sessions, including the
            // Artwork bytes.
            Assert.True(first.DataEquals(second));

            using (var session = factory.OpenSession())
            {
                // Load gives back an NHibernate proxy subclass, and == must still treat it as the
                // same song as the plain instance.
                var proxy = session.Load<Song>(songId);
                Assert.NotEqual(typeof(Song), proxy.GetType());
                Assert.True(first == proxy);
            }
        }

        [Fact]
        public void Inserts_updates_and_deletes_are_reported()
        {
            var manager = new DatabaseManager("10.0.0");
            var factory = manager.GetSessionFactory();
            var changes = new List<string>();
            // Records each event as "ChangeType EntityName", in the order raised.
            manager.DatabaseChangedListener.DatabaseChanged += (sender, e) => changes.Add(e.ChangeType + " " + e.Entity.GetType().Name);

            var songId = Save(factory, new Song { File = "/music/a.mp3" });
            using (var session = factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Get<Song>(songId).SongName = "Renamed";
                transaction.Commit();
            }
            using (var session = factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Delete(session.Get<Song>(songId));
                transaction.Commit();
            }

            // Exactly one event per change: the rename is found by dirty checking when the
            // transaction commits.
            Assert.Equal(new[] { "Insert Song", "Update Song", "Delete Song" }, changes);
        }

        [Fact]
        public void A_clean_flush_raises_no_update_for_songs_without_keys_or_for_the_seeded_roots()
        {
            var manager = new DatabaseManager("10.0.0");
            var factory = manager.GetSessionFactory();
            var changes = new List<string>();
            manager.DatabaseChangedListener.DatabaseChanged += (sender, e) => changes.Add(e.ChangeType + " " + e.Entity.GetType().Name);

            using (var session = factory.OpenSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Save(new Song { File = "/music/no-key.mp3" });
                // An explicit flush, then a query that can flush again, then a commit: none of
                // these may report the key-less song or the seeded roots as changed.
                session.Flush();
                session.QueryOver<Collection>().List();
                transaction.Commit();
            }

            Assert.Equal(new[] { "Insert Song" }, changes);
        }

        [Fact]
        public void An_older_library_is_migrated_to_the_current_schema_version()
        {
            Open();
            // A new library is at schema version 1.
            Assert.Equal(1, Scalar<int>("SELECT [Value] FROM [_Param] WHERE [Key] = 'SchemaVersion'"));
            // Sets every _Param value to 0 and clears every Collection.Sequence, so reopening must
            // run the migration from version 0.
            Execute("UPDATE [_Param] SET [Value] = 0; UPDATE [Collection] SET [Sequence] = NULL");

            Open();

            Assert.Equal(1, Scalar<int>("SELECT [Value] FROM [_Param] WHERE [Key] = 'SchemaVersion'"));
            // In SQLite, "IS NOT -1" is also true for NULL, so a count of 0 means every row now
            // holds exactly -1 and none stayed null.
            Assert.Equal(0, Scalar<int>("SELECT COUNT(*) FROM [Collection] WHERE [Sequence] IS NOT -1"));
        }

        [Fact]
        public void A_library_from_a_newer_version_is_refused()
        {
            Open();
            // Version 2 is above the current 1, so opening must fail with a message naming a newer
            // version.
            Execute("UPDATE [_Param] SET [Value] = 2 WHERE [Key] = 'SchemaVersion'");

            var error = Assert.Throws<DatabaseMigrationException>(() => Open());
            Assert.Contains("newer version", error.Message);
        }
    }
}
