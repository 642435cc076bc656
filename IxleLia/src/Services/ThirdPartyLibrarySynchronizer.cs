using Autofac;
using IxleLia.Domain;
using IxleLia.Messages;
using IxleLia.Data;
using IxleLia.Data.Transformers;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Projections;
using IxleLia.Query;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using IxleLia.UI;

namespace IxleLia.Services
{
    public abstract class ThirdPartyLibrarySynchronizer : IThirdPartyLibrarySynchronizer
    {
        private readonly ICollectionManager _collectionManager;
        private readonly ISongManager _songManager;
        private readonly Lazy<ISessionFactory> _sessionFactory;
        private readonly Messenger _messenger;
        private readonly IImportThirdPartySongsQueueService _importThirdPartySongsQueueService;
        private readonly ThirdPartyLibraryService _thirdPartyLibraryService;
        private readonly IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter _progressReporter;

        public abstract LibraryTypes LibraryType { get; }

        private ISessionFactory SessionFactory
        {
            get { return _sessionFactory.Value; }
        }

        protected virtual int ChunkSize { get; } = 100;

        protected virtual int MaxConcurrentChunks { get; } = 8;

        public ThirdPartyLibrarySynchronizer(
            ICollectionManager collectionManager,
            ISongManager songManager,
            Lazy<ISessionFactory> sessionFactory,
            Messenger messenger,
            IImportThirdPartySongsQueueService importThirdPartySongsQueueService,
            ThirdPartyLibraryService thirdPartyLibraryService,
            IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter progressReporter)
        {
            _collectionManager = collectionManager;
            _songManager = songManager;
            _sessionFactory = sessionFactory;
            _messenger = messenger;
            _importThirdPartySongsQueueService = importThirdPartySongsQueueService;
            _thirdPartyLibraryService = thirdPartyLibraryService;
            _progressReporter = progressReporter;
        }

        ///<summary>
        /// Names of play lists that are created automatically by the third party app
        ///</summary>
        public virtual IEnumerable<string> SystemPlayListNames { get { return Enumerable.Empty<string>(); } }

        public IEnumerable<string> WatchPaths { get { return _thirdPartyLibraryService.WatchPaths; } }

        /// <summary>
        /// Runs one full pass: read the external library, sync songs, then playlists, then
        /// memberships. Returns at once when the app is not installed, so no synchronizing or
        /// synchronized message is published in that case.
        /// </summary>
        public async Task Synchronize()
        {
            if (!_thirdPartyLibraryService.IsAppInstalled())
            {
                return;
            }
            try
            {
                // Published on the UI thread and blocking until it runs; the error and finished
                // messages below are published on the calling thread.
                Task.Factory.StartNew(() => _messenger.Publish(new LibrarySynchronizingMessage(LibraryType, _progressReporter)),
                    CancellationToken.None, TaskCreationOptions.None, Schedulers.UIThread).Wait();

                var thirdPartyCollections = _thirdPartyLibraryService
                    .ReadThirdPartyCollections(
                        //Report Progress
                        chunkRead =>
                        {
                            _progressReporter.ReportProgress(
                                ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.ReadLibrary, 
                                chunkRead);
                        });

                thirdPartyCollections = ExcludeSystemPlaylists(thirdPartyCollections);

                var thirdPartySongFiles = _thirdPartyLibraryService.DistinctSongFiles.ToHashSet();

                // ToDictionary throws on two external collections with the same Id, which fails
                // the whole sync.
                var thirdPartyCollectionLookups = thirdPartyCollections.ToDictionary(c => c.Id, c => c);

                _progressReporter.ReportStepComplete(ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.ReadLibrary);

                var dbCollections = (await _collectionManager.GetCollections(LibraryType, false, true)).ToList();

                var dbCollectionIds = dbCollections.Select(c => c.ThirdPartyId).ToHashSet();

                // The add, delete and update sets are lazy queries; each Count() and foreach
                // re-runs them. For the add set, every run builds new Collection objects through
                // ToCollection, so the objects counted are not the ones inserted.
                var collectionsToBeAdded = GetCollectionsNotInDb(thirdPartyCollections, dbCollectionIds).Where(c => !c.IsLibrary);

                //Need to insert playlist right away to insert songs into the FK Playlist_SongKeyName_Membership
                _progressReporter.AmountOfPlaylistsToAdd = collectionsToBeAdded.Count();
               
                var collectionsToBeDeleted = GetDbCollectionsNotInThirdParty(dbCollections, thirdPartyCollectionLookups).Where(c => !c.IsLibrary);

                _progressReporter.AmountOfPlaylistsToDelete = collectionsToBeDeleted.Count();

                // Unlike the other two sets, this call has already run: HasSameValuesAs and Update
                // copy the external values onto the matching dbCollections before the transaction
                // opens.
                var collectionsToUpdate = GetDbCollectionsDifferentThanCollections(thirdPartyCollectionLookups, dbCollections).Where(c => !c.IsLibrary);
                _progressReporter.AmountOfPlaylistsToUpdate = collectionsToUpdate.Count();

                // Songs are added and deleted before any playlist changes, and the returned list
                // is read after those changes, so membership matching sees newly imported songs.
                var songs = await SynchronizeSongs(thirdPartySongFiles);

                // Playlist writes share the background query mutex and are skipped entirely once
                // shutdown has begun; the later membership pass checks the same flag.
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenStatelessSession())
                        using (var transaction = session.BeginTransaction())
                        {
                            foreach (var collection in collectionsToBeAdded)
                            {
                                session.Insert(collection);
                                _progressReporter.ReportProgress(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.AddPlaylists, 1);
                            }

                            _progressReporter.ReportStepComplete(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.AddPlaylists);

                            // Deletion happens through the collection manager on this same
                            // stateless session, so it commits or rolls back with the inserts and
                            // updates.
                            if (collectionsToBeDeleted.Any())
                            {
                                var collectionIdsToBeDeleted = collectionsToBeDeleted.Select(c => c.Id).ToList();
                                _collectionManager.DeleteCollections(collectionIdsToBeDeleted, session);
                                _progressReporter.ReportProgress(
                                    IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.DeletePlaylists,
                                    collectionIdsToBeDeleted.Count());
                            }

                            _progressReporter.ReportStepComplete(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.DeletePlaylists);

                            foreach (var collection in collectionsToUpdate)
                            {
                                session.Update(collection);
                                _progressReporter.ReportProgress(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.UpdatePlaylists, 1);
                            }

                            _progressReporter.ReportStepComplete(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.UpdatePlaylists);

                            transaction.Commit();
                        }
                    }
                }

                //After adding and deleting songs from the DB we need to refetch all collections to get the newly added
                var allCollections = (await _collectionManager.GetCollections(LibraryType, true, true)).ToList();

                // Indexes the lookup by ThirdPartyId for every refetched collection, so a
                // collection without a match in thirdPartyCollectionLookups throws
                // KeyNotFoundException and ends the pass through the catch below.
                SynchronizeCollectionSongs(allCollections, thirdPartyCollectionLookups, songs);
            }
            catch (Exception ex)
            {
                // Only the first inner exception of an AggregateException decides the error type;
                // the others are dropped.
                if (ex is AggregateException)
                {
                    ex = ((AggregateException)ex).InnerExceptions[0];
                }
                // An OutOfMemoryException is reported as a file too large; every other failure is
                // reported as general.
                var errorType = ex is OutOfMemoryException ? ThirdPartyLibraryErrorTypes.FileToLarge : ThirdPartyLibraryErrorTypes.General;
                _messenger.Publish(new ErrorImportingThirdPartyLibraryMessage(LibraryType, errorType));                
            }
            finally
            {
                // Runs after success, failure and the shutdown skip alike, so listeners always see
                // the end of a sync that has started.
                _messenger.Publish(new LibrarySynchronizedMessage(LibraryType));
            }
        }

        private List<ThirdPartyCollection> ExcludeSystemPlaylists(IEnumerable<ThirdPartyCollection> thirdPartyCollections)
        {
            var systemPlaylistsHashset = this.SystemPlayListNames.ToHashSet();

            return thirdPartyCollections.Where(t => !systemPlaylistsHashset.Contains(t.Name)).ToList();
        }

        /// <summary>
        /// Adds songs that are missing in DB and deletes songs that are in DB but not found in third party app
        /// </summary>
        private async Task<IEnumerable<SongDbSyncRepresentation>> SynchronizeSongs(HashSet<string> thirdPartySongFiles)
        {
            IEnumerable<SongDbSyncRepresentation> songs = null;

            try
            {
                var songsInDb = GetSongsFromDb();

                var filePathsToAdd = GetSongFilesNotInDb(songsInDb, thirdPartySongFiles);

                _progressReporter.AmountOfSongsToAdd = filePathsToAdd.Count();
                // Membership totals are estimated at 1.5 per song until the real counts are known;
                // for 200 new files the estimate is 300. SynchronizeCollectionSongs later
                // overwrites both values with actual counts.
                _progressReporter.AmountOfMembershipsToAdd = Convert.ToInt32(filePathsToAdd.Count() * 1.5);//The weight of how much time it takes to Add a playlist compared to a memebership

                var songsInDbNotInThirdPartyApp = _collectionManager.GetSongsOnlyInLibrary(LibraryType);

                var songsToBeDeleted = GetSongsNotInThirdPartyApp(songsInDbNotInThirdPartyApp, thirdPartySongFiles);

                //need to delete memberships after the songs are removed from the library, otherwise songs will still exist in DB library
                var songIdsToDelete = songsToBeDeleted.Select(s => s.ID);

                _progressReporter.AmountOfSongsToDelete = songsToBeDeleted.Count();
                _progressReporter.AmountOfMembershipsToDelete = Convert.ToInt32(songsToBeDeleted.Count() * 1.5); //The weight of how much time it takes to Delete a playlist compared to a memebership

                // New files are imported in chunks of ChunkSize, up to MaxConcurrentChunks at a
                // time; with the defaults, 1,000 files make 10 chunks of 100, with at most 8 in
                // flight.
                await filePathsToAdd.ProcessInChunksAsync(ChunkSize, MaxConcurrentChunks, filePaths => AddSongsNotInDb(filePaths));
                _progressReporter.ReportStepComplete(ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.AddSongs);

                await _songManager.Delete(songIdsToDelete, chunkSizeDeleted => _progressReporter.ReportProgress(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.DeleteSongs, chunkSizeDeleted));
                _progressReporter.ReportStepComplete(ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.DeleteSongs);

                // Re-read after adding and deleting so the result holds the IDs of songs just
                // inserted.
                songs = GetSongsFromDb();
            }
            catch (Exception)
            {
                // Rethrown unchanged so Synchronize reports the failure.
                throw;
            }
            return songs;
        }

        private async Task AddSongsNotInDb(IEnumerable<string> filePaths)
        {
            var songsProcessedIterator = 0;
            var songFilesToAdd = await _importThirdPartySongsQueueService.AddFiles(filePaths, amountOfSongsAdded =>
            {
                // The counter cycles 0 to 9, and progress is reported on only the first 7
                // callbacks of every 10, so the import phase fills about 70% of its share of the
                // AddSongs step.
                if (songsProcessedIterator == 10)
                {
                    songsProcessedIterator = 0;
                }

                if (songsProcessedIterator < 7)
                {
                    _progressReporter.ReportProgress(ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.AddSongs, amountOfSongsAdded);
                }
                songsProcessedIterator++;
            });

            // inserting songs is the average weight
            double weightOfTimeSaveToProcess = 3;

            songsProcessedIterator = 0;
            await _collectionManager.InsertSongs(songFilesToAdd, amountOfSongsInserted =>
            {
                if (songsProcessedIterator == 10)
                {
                    songsProcessedIterator = 0;
                }

                // The insert phase reports on 3 callbacks of every 10, about 30% of the step. The
                // two phases together make 10 of every 10 per block of callbacks.
                if (songsProcessedIterator < weightOfTimeSaveToProcess)
                {
                    _progressReporter.ReportProgress(ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.AddSongs, amountOfSongsInserted);
                }
                songsProcessedIterator++;
            });

            // Report any errors (such as invalid file types for LibraryType)
            var filesWithErrors = songFilesToAdd.Where(s => s.Status == QueuedFileStatus.Error);
            PublishSongErrors(filesWithErrors);
        }

        /// <summary>
        /// Returns one row per file path: when several Song rows share a path, the first ID
        /// returned is kept. During shutdown it returns an empty list, which would make every
        /// external file look new to the caller.
        /// </summary>
        private IEnumerable<SongDbSyncRepresentation> GetSongsFromDb()
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenStatelessSession())
                    {
                        return session.CreateSQLQuery(
                            @"SELECT DISTINCT Song.ID as SongId, [File] as FilePath
                            FROM Song"
                        )
                        // Typed so that the ids come back as Guids whichever way the database
                        // stores them.
                        .AddScalar("SongId", NHibernateUtil.Guid).AddScalar("FilePath", NHibernateUtil.String)
                        .DynamicList().GroupBy(x => ((dynamic)x).FilePath).
                        Select(x => new SongDbSyncRepresentation()
                        {
                            SongId = ((dynamic)x.First()).SongId,
                            FilePath = ((dynamic)x.First()).FilePath
                        }).ToList();
                    }
                }
                else
                {
                    return new List<SongDbSyncRepresentation>();
                }
            }
        }

        private IEnumerable<string> GetSongFilesNotInDb(IEnumerable<SongDbSyncRepresentation> songsInDb, IEnumerable<string> thirdPartySongFiles)
        {
            var dbFilesLookup = songsInDb.Select(s => s.FilePath).ToHashSet();
            var fileToAdds = new List<string>();

            foreach (var thirdPartyFile in thirdPartySongFiles)
            {
                if (!dbFilesLookup.Contains(thirdPartyFile))
                {
                    fileToAdds.Add(thirdPartyFile);
                }
            }

            return fileToAdds;
        }

        private IEnumerable<SongForComparison> GetSongsNotInThirdPartyApp(IEnumerable<SongForComparison> songsInDb, IEnumerable<string> thirdPartySongFiles)
        {
            var thirdPartyFilesLookup = thirdPartySongFiles.ToHashSet();
            return songsInDb.Where(songInDb => !thirdPartyFilesLookup.Contains(songInDb.File));
        }

        /// <summary>
        /// Matches on ThirdPartyId and stamps this synchronizer's LibraryType on each new
        /// collection.
        /// </summary>
        private IEnumerable<Collection> GetCollectionsNotInDb(IEnumerable<ThirdPartyCollection> thirdPartyCollections, IEnumerable<Guid> dbThirdPartyIds)
        {
            return thirdPartyCollections.Where(thirdPartyCollection => !dbThirdPartyIds.Contains(thirdPartyCollection.Id)).Select(thirdPartyCollection =>
            {
                var collection = thirdPartyCollection.ToCollection();
                collection.LibraryType = LibraryType;
                return collection;
            });
        }

        private IEnumerable<Collection> GetDbCollectionsNotInThirdParty(IEnumerable<Collection> dbCollections, Dictionary<Guid, ThirdPartyCollection> thirdPartyCollectionLookup)
        {
            return dbCollections.Where(dbCollection => !thirdPartyCollectionLookup.ContainsKey(dbCollection.ThirdPartyId));
        }

        /// <summary>
        /// Mutates each matched db collection in place and returns only those that changed;
        /// collections with no external match are left alone.
        /// </summary>
        private List<Collection> GetDbCollectionsDifferentThanCollections(Dictionary<Guid, ThirdPartyCollection> thirdPartyCollectionLoolkup, IEnumerable<Collection> dbCollections)
        {
            ThirdPartyCollection matchedThirdPartyCollection = null;
            var collectionsToUpdate = new List<Collection>();

            foreach (var dbCollection in dbCollections)
            {
                bool needsUpdate = false;
                //Update the values
                if (thirdPartyCollectionLoolkup.TryGetValue(dbCollection.ThirdPartyId, out matchedThirdPartyCollection))
                {
                    if (!matchedThirdPartyCollection.HasSameValuesAs(dbCollection))
                    {
                        matchedThirdPartyCollection.Update(dbCollection);
                        needsUpdate = true;
                    }

                    if (needsUpdate)
                    {
                        collectionsToUpdate.Add(dbCollection);
                    }
                }
            }
            return collectionsToUpdate;
        }

        /// <summary>
        /// Fetch playlist memberships in LANRAVAN and in the 3rd party app
        /// Memberships that exist in LANRAVAN only are deleted
        /// Memberships that exist in the 3rd party app but not in LANRAVAN are added
        /// </summary>
        private void SynchronizeCollectionSongs(IEnumerable<Collection> dbCollections, Dictionary<Guid, ThirdPartyCollection> thirdPartyCollectionsLookup, IEnumerable<SongDbSyncRepresentation> allDbSongs)
        {
            var songMembershipsToAdd = new List<SongCollectionMembership>();
            var songMembershipsToDelete = new List<SongCollectionMembership>();

            // ToDictionary throws on duplicate paths; GetSongsFromDb groups by path so each path
            // appears once.
            var allDbSongsFilePathLookup = allDbSongs.ToDictionary(s => s.FilePath, s => s);

            foreach (var dbCollection in dbCollections)
            {
                var thirdPartyCollection = thirdPartyCollectionsLookup[dbCollection.ThirdPartyId];

                var membershipNotInCollection = GetMembershipsNotInDb(dbCollection, thirdPartyCollection.Tracks, allDbSongsFilePathLookup);
                songMembershipsToAdd.AddRange(membershipNotInCollection);
                // Replaces the 1.5-per-song estimate with the running real count as each
                // collection is processed.
                _progressReporter.AmountOfMembershipsToAdd = songMembershipsToAdd.Count();

                var membershipNotInThirdPartyApp = GetDbMembershipsNotInThirdParty(dbCollection, thirdPartyCollection.Tracks);
                songMembershipsToDelete.AddRange(membershipNotInThirdPartyApp);
                _progressReporter.AmountOfMembershipsToDelete = songMembershipsToDelete.Count();
            }

            //This will allow insert/delete calls to comeback pretty fast
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return;
                }

                using (var session = SessionFactory.OpenStatelessSession())
                using (var trans = session.BeginTransaction())
                {
                    foreach (var membership in songMembershipsToAdd)
                    {
                        session.Insert(membership);
                        // Progress moves one step per inserted membership; deletions report only
                        // completion.
                        _progressReporter.ReportProgress(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.AddSongMemberships, 1);
                    }
                    _progressReporter.ReportStepComplete(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.AddSongMemberships);

                    if (songMembershipsToDelete.Any())
                    {
                        var ids = songMembershipsToDelete.Select(c => c.ID).ToList();
                        _collectionManager.DeleteSongCollectionMemberships(ids, session);
                    }                    
                    _progressReporter.ReportStepComplete(IxleLia.Services.ProgressReporting.ThirdPartySynchronizeProgressReporter.ProgressStepTypes.DeleteSongMemberships);

                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Tracks whose file has no Song row are logged and skipped rather than failing the sync.
        /// The membership song carries only an ID, which is enough for the insert.
        /// </summary>
        private IEnumerable<SongCollectionMembership> GetMembershipsNotInDb(Collection dbCollection, IEnumerable<Track> thirdPartyTracks,
            Dictionary<string, SongDbSyncRepresentation> allDbSongsFilePathLookup)
        {
            var dbSongPaths = dbCollection.Songs.Select(s => s.Song.File).ToHashSet();

            return thirdPartyTracks.Where(t => !dbSongPaths.Contains(t.FilePath)).Select(f =>
            {
                SongDbSyncRepresentation songRepresentation = null;

                if (!allDbSongsFilePathLookup.TryGetValue(f.FilePath, out songRepresentation))
                {
                    Tracing.TraceInformation("The file " + f.FilePath + " is not found in the DB");
                    return null;
                    //This can happen when the song is attempted to be added but an error occured while ready tags e.g. invalid bitrate
                    //can also happen if the song was never synced at all
                }

                var membership = new SongCollectionMembership();
                membership.Collection = dbCollection;
                membership.Song = new Data.Song() { ID = songRepresentation.SongId };
                return membership;
            }).Where(membership => membership != null);
        }

        /// <summary>
        /// Matches by file path only, so a track listed twice externally still counts as one
        /// membership.
        /// </summary>
        private IEnumerable<SongCollectionMembership> GetDbMembershipsNotInThirdParty(Collection dbCollection, IEnumerable<Track> thirdPartyTracks)
        {
            var thirdPartyTracksFiles = thirdPartyTracks.Select(s => s.FilePath).ToHashSet();

            return dbCollection.Songs.Where(s => !thirdPartyTracksFiles.Contains(s.Song.File));
        }

        private void PublishSongErrors(IEnumerable<QueuedFile> files)
        {
            foreach(var file in files)
            {
                PublishSongError(file);
            }
        }

        /// <summary>
        /// Each failed queued file produces its own message carrying the song ID, error type and
        /// text.
        /// </summary>
        private void PublishSongError(QueuedFile file)
        {
            _messenger.Publish(new ReadTagsErrorMessage
            {
                SongId = file.Song.ID,
                ErrorType = file.ErrorType,
                ErrorText = file.ErrorText
            });
        }
    }
}
