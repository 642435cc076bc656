/*
 * Reads Serato's library files and turns them into collections for the ThirdPartyLibraryService
 * base class. Song paths come from the database file, and each *.crate file in the crates folder
 * becomes one collection. Serato counts as installed when the database file exists, and as open
 * when a process name starts with "Serato". Changes under WatchPaths can signal that
 * ReadCollections should run again, and ReadCollections builds the crate collections plus one root
 * collection of the songs left over.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Services;

namespace IxleLia.Audio.Serato
{
    /// <summary>
    /// Reads Serato's library from the _Serato_ folder in the user's My Music folder: every song
    /// from "database V2", and each crate of Subcrates as a playlist.
    /// </summary>
    public class SeratoLibraryService : ThirdPartyLibraryService, IService
    {
        /// <summary>
        /// Supplies the id of the Serato root collection, so the root keeps the id that id belongs
        /// to rather than one hashed from its name.
        /// </summary>
        private readonly ICollectionManager _collectionManager;
        private readonly string _seratoFolderPath;

        public SeratoLibraryService(ISupportedFilesService supportedFilesService, ICollectionManager collectionManager)
            : base(supportedFilesService)
        {
            _collectionManager = collectionManager;
            // Every path the service uses is built from this folder, which is fixed when the
            // service is constructed.
            _seratoFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "_Serato_");
        }

        private string DatabaseFilePath => Path.Combine(_seratoFolderPath, "database V2");

        private string CratesFolderPath => Path.Combine(_seratoFolderPath, "Subcrates");

        /// <summary>
        /// Only the database file is checked, so a _Serato_ folder without "database V2" counts as
        /// not installed.
        /// </summary>
        public override bool IsAppInstalled() => File.Exists(DatabaseFilePath);

        public override bool IsAppOpen()
        {
            foreach (var process in Process.GetProcesses())
            {
                // The prefix match ignores case, so any process named "serato..." counts, and the
                // scan stops at the first match.
                if (process.ProcessName.StartsWith("Serato", StringComparison.OrdinalIgnoreCase))
                {
                    Tracing.TraceInformation("Serato is open.");
                    return true;
                }
            }

            return false;
        }

        public override IEnumerable<string> WatchPaths => new[] { DatabaseFilePath, CratesFolderPath };

        /// <summary>
        /// Null when the file is missing or cannot be read, because any exception is caught here.
        /// </summary>
        public override long? GetFileSizeInBytes()
        {
            try
            {
                return new FileInfo(DatabaseFilePath).Length;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Crates come first, by their name, and the root collection last; the root holds only the
        /// songs that are in no crate.
        /// </summary>
        protected override IEnumerable<ThirdPartyCollection> ReadCollections(Action<int> chunkRead = null)
        {
            // chunkRead is passed straight to the database reader, which uses it to report
            // progress.
            var database = SeratoDatabase.FromFile(DatabaseFilePath, chunkRead);

            // When there is no crates folder there are no crate collections, so the root gets
            // every song in the database.
            var crates = Directory.Exists(CratesFolderPath)
                ? Directory.GetFiles(CratesFolderPath, "*.crate").Select(f => SeratoCrate.FromFile(f)).ToList()
                : new List<SeratoCrate>();

            // The id is a hash of the crate name, so a crate gets the same Guid on every read, and
            // two crates with the same name share one id.
            var collections = crates.Select(crate => new ThirdPartyCollection
            {
                Id = ConvertStringToGuid(crate.Name),
                Name = crate.Name,
                Tracks = crate.SongPaths.Select(p => new Track { FilePath = p }).Distinct().ToList()
            }).ToList();

            // Distinct and this set compare Tracks by Track's own equality, so a database song is
            // left out of the root only when that equality matches it to a crate track.
            var tracksInCrates = collections.SelectMany(c => c.Tracks).ToHashSet();
            collections.Add(new ThirdPartyCollection
            {
                IsRootCollection = true,
                Id = _collectionManager.GetLibraryRootCollectionId(LibraryTypes.Serato),
                Tracks = database.SongPaths.Select(p => new Track { FilePath = p }).Distinct().Where(t => !tracksInCrates.Contains(t)).ToList(),
                Name = "Root"
            });

            return collections;
        }

        private static Guid ConvertStringToGuid(string inputString)
        {
            // MD5 yields exactly the 16 bytes the Guid constructor needs; for example, the same
            // crate name always maps to the same Guid.
            return new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(inputString)));
        }
    }
}
