using IxleLia.Audio.Tagging;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Extensions;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Helpers;
using IxleLia.Messages;
using IxleLia.Properties;
using IxleLia.Query;
using IxleLia.UI;
using IxleLia.Projections;
using NHibernate;
using NHibernate.Exceptions;
using NHibernate.Transform;
using NHibernate.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Linq.Expressions;
using NHibernate.Criterion;
using NHibernate.Type;
using NHibernate.SqlCommand;
using Autofac;

namespace IxleLia.Services
{
    class CollectionManager : ICollectionManager, IService
    {
        private readonly Lazy<ISessionFactory> _sessionFactory;
        private readonly ISongEnergySegmentCache _energySegmentCache;
        private readonly Messenger _messenger;
        private readonly IFileNameParser _fileNameParser;
        private readonly ISongManager _songManager;
        private const int ChunkSize = 1000;
        public const int TimeInHoursThatSongConsideredIsRecentlyAdded = 24;

        public CollectionManager(Lazy<ISessionFactory> sessionFactory,
            ISongEnergySegmentCache energySegmentCache,
            Messenger messenger, ISongManager songManager,
            IFileNameParser fileNameParser)
        {
            _sessionFactory = sessionFactory;
            _energySegmentCache = energySegmentCache;
            _messenger = messenger;
            _songManager = songManager;
            _fileNameParser = fileNameParser;
        }

        ISessionFactory SessionFactory => _sessionFactory.Value;

        public bool TryGetByThirdPartyId(Guid thirdPartyId, out Collection collection)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    collection = null;
                    return false;
                }

                using (var session = _sessionFactory.Value.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    collection = session.Query<Collection>()
                        .SingleOrDefault(c => c.ThirdPartyId == thirdPartyId);

                    tx.Commit();
                    return collection != null;
                }

            }
        }

        public Guid? FindSongByFileName(string fileName)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return Guid.Empty;
                }

                using (var session = SessionFactory.OpenStatelessSession())
                {
                    var fileHash = PathUtilities.CreateFilePathHash(fileName);
                    var foundSong = session.Query<Song>().Where(s => s.FilePathHash == fileHash)
                        .Select(s => s.ID).FirstOrDefault();

                    // The query yields Guid.Empty when no row matches, which is mapped to null
                    // here; during shutdown, however, Guid.Empty itself is returned, so callers
                    // see two different "not found" values.
                    return foundSong != Guid.Empty ? foundSong : (Guid?)null;
                }
            }
        }

        public bool TryGetSongByFileName(string fileName, out Song song)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenStatelessSession())
                    using (var tx = session.BeginTransaction())
                    {
                        var fileHash = PathUtilities.CreateFilePathHash(fileName);

                        // SingleOrDefault throws if two songs share the same path hash, so the
                        // hash is expected to be unique per song.
                        song = session.Query<Song>().SingleOrDefault(s => s.FilePathHash == fileHash);

                        tx.Commit();
                        return song != null;
                    }

                }
            }

            song = null;
            return false;
        }

        public IEnumerable<Song> EnumerateAllSongs(int batchSize = ChunkSize, Expression<Func<Song, Song>> selector = null)
        {
            // The lock and the open session stay held across every yield, so the mutex is released
            // only when the caller finishes or disposes the enumeration; a slow consumer blocks
            // all other database work until then.
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    // When shutting down the sequence is simply empty rather than throwing.
                    yield break;
                }

                using (var session = SessionFactory.OpenSession())
                {
                    var runningCount = 0;
                    IList<Song> songs;
                    do
                    {
                        IQueryable<Song> query = session.Query<Song>();
                        if (selector != null)
                        {
                            query = query.Select(selector);
                        }
                        // Take always uses ChunkSize, not the batchSize argument, so passing
                        // another batch size has no effect on paging.
                        query = query.OrderBy(s => s.ID).Skip(runningCount).Take(ChunkSize);

                        songs = query.ToList();

                        runningCount += songs.Count;
                        foreach (var song in songs)
                        {
                            yield return song;
                        }
                    }
                    while (songs.Count > 0);
                }
            }
        }

        public void UpdateEnergyLevel(Guid songId, SongEnergySegment songEnergySegment)
        {
            // Runs on the database-update scheduler so it is ordered after earlier queued writes;
            // the caller is not given the task and cannot observe completion or failures.
            Task.Factory.StartNew(() =>
            {
                var structure = GetSongStructure(songId);

                if (structure == null)
                {
                    return;
                }

                // Segments are matched only by exact StartTime equality; if no segment starts at
                // that time nothing is changed and no message is published.
                var song = structure.EnergySegments.FirstOrDefault(x => x.StartTime == songEnergySegment.StartTime);

                if (song != null)
                {
                    // The change message carries the old value, so it is published before the
                    // segment is overwritten.
                    _messenger.Publish(new AnSegmentEnergyLevelChanged
                    {
                        From = song.Energy.ToString(CultureInfo.InvariantCulture),
                        To = songEnergySegment.Energy.ToString(CultureInfo.InvariantCulture)
                    });

                    song.Energy = songEnergySegment.Energy;

                    // The structure is written first, then the overall energy is recomputed from
                    // the edited structure and stored on the song; these are two separate
                    // transactions, so a failure between them leaves the song's overall value
                    // stale.
                    DoSongStructureUpdate(songId, structure);

                    var overallEnergy = structure.CalculateOverallEnergy();
                    UpdateSong(songId, s => { s.OverallEnergy = overallEnergy; });
                }
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
        }

        public void UpdateKeySegment(Guid songId, SongSegment keySegment)
        {
            Task.Factory.StartNew(() =>
            {
                var structure = GetSongStructure(songId);

                if (structure == null)
                {
                    return;
                }

                var song = structure.KeySegments.FirstOrDefault(x => x.StartTime == keySegment.StartTime);
                if (song != null)
                {
                    _messenger.Publish(new AnSegmentKeyChanged
                    {
                        From = song.KeyResult.ToString(),
                        To = keySegment.KeyResult.ToString()
                    });

                    song.KeyResult = keySegment.KeyResult;

                    // Same two-step write as the energy update: the structure is saved, then the
                    // main key is recalculated from it and saved on the song in its own
                    // transaction.
                    DoSongStructureUpdate(songId, structure);

                    var mainKey = structure.CalculateMainKey();
                    UpdateSong(songId, s => { s.MainKey = mainKey; });
                }
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
        }

        public int GetSongCount(Guid? collectionId)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return 0; 
                }

                using (var session = SessionFactory.OpenStatelessSession())
                {
                    // A null or empty collection id means "whole library" and counts every song
                    // rather than memberships.
                    if (!collectionId.HasValue || collectionId == Guid.Empty)
                    {
                        return session.Query<Song>().Count();
                    }

                    return session.Query<SongCollectionMembership>()
                        .Where(m => m.Collection.Id == collectionId.Value).Count();
                }
            }
        }

        public Task InsertSongs(IEnumerable<QueuedFile> queuedFiles, Action<int> onInsert = null)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (BackgroundQueryManager.ShuttingDown)
                    {
                        return;
                    }

                    using (var session = _sessionFactory.Value.OpenStatelessSession())
                    using (var tx = session.BeginTransaction())
                    {
                        // Materialised once so the sequence is not re-enumerated when building the
                        // message after commit; songs created inside the loop must be the same
                        // instances published later.
                        queuedFiles = queuedFiles.ToList();

                        foreach (var queuedFile in queuedFiles)
                        {
                            if (queuedFile.Song == null)
                            {
                                var song = new Song();

                                PopulateSongFromQueuedFile(song, queuedFile);

                                queuedFile.RecordSong(song);
                            }

                            // Every inserted song gets a fresh UTC analysis time, overwriting any
                            // value set by PopulateSongFromQueuedFile.
                            queuedFile.Song.LastAnalyzedUtc = DateTime.UtcNow;
                            // A stateless session inserts rows directly with no duplicate check,
                            // so a file already in the database produces a second row or a
                            // constraint failure that rolls back the whole batch.
                            session.Insert(queuedFile.Song);

                            // Reports progress one song at a time; the callback runs before
                            // commit, so counts reported can exceed what is stored if the commit
                            // fails.
                            onInsert?.Invoke(1);
                        }

                        tx.Commit();

                        var songs = queuedFiles.Select(q => q.Song);

                        _messenger.Publish(new SongsCreatedMessage(songs));
                    }
                }
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
        }

        /// <summary>
        /// Upserts by file path: an existing song (by current path, or by original path after a
        /// rename) is refreshed in place, otherwise a new song plus its serialized structure and
        /// initial collection memberships are saved. Must run inside the caller's transaction.
        /// </summary>
        private Song InsertSong(QueuedFile queuedFile, SongStructure songStructure, bool ensureSongInLibrary, bool updateAnalyzedTime, ISession session)
        {
            var song = TryFindExistingSong(queuedFile, session);

            if (song != null)
            {
                PopulateSongFromQueuedFile(song, queuedFile, songStructure);

                if (updateAnalyzedTime)
                {
                    // Existing songs take local time here, while PopulateSongFromQueuedFile and
                    // InsertSongs write UTC into the same field.
                    song.LastAnalyzedUtc = DateTime.Now;
                }

                if (songStructure != null)
                {
                    DoSongStructureUpdate(song.ID, songStructure, session);
                }
            }

            else
            {
                song = new Song();

                PopulateSongFromQueuedFile(song, queuedFile, songStructure);

                var lastAnalyzedDate = song.LastAnalyzedUtc;
                // A new song keeps the time set during population unless none was set (MinValue)
                // or the caller asks for a refresh.
                if (lastAnalyzedDate == DateTime.MinValue || updateAnalyzedTime)
                {
                    song.LastAnalyzedUtc = DateTime.Now;
                }
                session.Save(song);

                // The song must be saved first so its ID is assigned before the structure row
                // references it; the structure is saved even when songStructure is null.
                session.Save(SerializeSongStructure(songStructure, song.ID));

                queuedFile.RecordSong(song);

                if (queuedFile.InitialCollectionIds != null)
                {
                    foreach (var initialCollectionId in queuedFile.InitialCollectionIds)
                    {
                        // Memberships are added only for newly created songs; an existing song's
                        // collections are not touched here.
                        AddToCollection(queuedFile, initialCollectionId, session);
                    }
                }
            }

            if (ensureSongInLibrary && queuedFile.Library.HasValue)
            {
                EnsureSongInLibrary(song, queuedFile.Library.Value, session);
            }

            return song;
        }

        public Task InsertSong(QueuedFile queuedFile, SongStructure songStructure, bool ensureSongInLibrary, bool updateAnalyzedTime)
        {
            return Task.Factory.StartNew(() =>
            {
                Song song = null;
                // If shutdown is in progress the body is skipped, but the message, cache and
                // RecordSong below still run with a null song.
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = _sessionFactory.Value.OpenSession())
                        using (var tx = session.BeginTransaction())
                        {
                            song = InsertSong(queuedFile, songStructure, ensureSongInLibrary, updateAnalyzedTime, session);

                            tx.Commit();
                        }
                    }
                }

                // Publishing happens after the lock is released so handlers that query the
                // database do not deadlock on the mutex.
                _messenger.Publish(new SongsCreatedMessage(song));

                CacheEnergySegments(song, queuedFile);

                queuedFile.RecordSong(song);
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
        }

        /// <summary>
        /// Overwrites tag-derived fields on every call; analysis fields, segments and
        /// LastAnalyzedUtc change only when both the audio analysis and the analysis result are
        /// present.
        /// </summary>
        public void PopulateSongFromQueuedFile(Song song, QueuedFile file, SongStructure songStructure = null)
        {
            var result = file.SongAnalysisResult;

            // DateAdded is set only once, so re-populating an existing song keeps its original
            // date.
            if (song.DateAdded == DateTime.MinValue)
            {
                song.DateAdded = DateTime.Now;
            }

            song.SongName = GetSongName(file);
            song.ArtistName = GetArtistName(file);
            song.Comment = file.Tags?.Comments;
            song.Genre = file.Tags?.Genre;
            song.Album = file.Tags?.Album;
            song.File = file.FullPath;
            song.Grouping = file.Tags?.Grouping;
            song.Year = file.Tags?.Year;
            // Comments, genre and the other tag fields become null when the file has no tags,
            // clearing values previously stored.
            song.Artwork = file.Tags?.Pictures.ToPictureBytes();
            song.IsAnalyzed = file.IsAnalyzed;

            if (file.AudioAnalysis != null && result is not null)
            {
                song.LastAnalyzedUtc = DateTime.UtcNow;
                song.Tempo = file.AudioAnalysis.Tempo;
                song.OverallVolume = file.AudioAnalysis.Volume;
                song.MainKey = CamelotKey.FromCamelot(result.KeySummary.MainKey);
                song.MainKeyConfidence = result.KeySummary.MainKeyConfidence;
                song.SecondKey = CamelotKey.FromCamelot(result.KeySummary.SecondKey);
                song.SecondKeyConfidence = result.KeySummary.SecondKeyConfidence;
                song.OverallEnergy = result.GetOverallEnergy(songStructure);
                song.ClippedPeaksCount = file.AudioAnalysis.ClippedPeaksCount;

                if (songStructure?.EnergySegments != null && songStructure.EnergySegments.Count > 0)
                {
                    var beatGridStart = new List<double> {songStructure.EnergySegments[0].StartTime.TotalSeconds};
                    if (song.Tempo != null)
                    {
                        // The second grid point is one beat after the first energy segment's
                        // start: at 120 BPM that is 60/120 = 0.5 s later, so a first segment at
                        // 2.0 s gives points 2.0 and 2.5.
                        beatGridStart.Add(beatGridStart[0] + 60.0/song.Tempo.Value);
                    }

                    var grid = new BeatGrid(beatGridStart);
                    song.EnergySegmentsCount = songStructure.EnergySegments.Count;
                }

                // Existing segments are cleared before the result's segments are added, so
                // repeated population never accumulates duplicates.
                song.ClearAllSegments();

                foreach (var segment in result.Segments.EmptyIfNull())
                {
                    var internalSegment = new SongSegment
                    {
                        StartTime = TimeSpan.FromSeconds(segment.StartTime),
                        EndTime = TimeSpan.FromSeconds(segment.EndTime),
                        KeyConfidence = segment.KeyConfidence,
                        KeyResult = CamelotKey.FromCamelot(segment.Key),
                        IsSingleNote = segment.IsSingleNote
                    };

                    song.AddSongSegment(internalSegment);
                }
            }
        }

        /// <summary>
        /// Falls back to parsing the file name when there is no title tag; an empty title tag still
        /// counts as present.
        /// </summary>
        private string GetSongName(QueuedFile file)
        {
            if (file.HasTitleTag && file.Tags != null)
            {
                return file.Tags.Title;
            }

            return _fileNameParser.SongPropertiesFromFileName(file.FileName).SongName;
        }

        private string GetArtistName(QueuedFile file)
        {
            if (file.HasArtistTag && file.Tags != null)
            {
                return file.Tags.Artist;
            }

            return _fileNameParser.SongPropertiesFromFileName(file.FileName).ArtistName;
        }

        /// <summary>
        /// Null names are replaced with empty strings before saving, so stored songs never hold
        /// null artist or song names through this path.
        /// </summary>
        public void AddSong(Song song)
        {
            if (song.ArtistName == null)
            {
                song.ArtistName = "";
            }

            if (song.SongName == null)
            {
                song.SongName = "";
            }

            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    session.Save(song);
                    tx.Commit();

                    _messenger.Publish(new SongsCreatedMessage(song));
                }
            }
        }

        /// <summary>
        /// Each chunk of ChunkSize items runs as its own task on the database-update scheduler,
        /// awaited in turn, so chunks never overlap and a failure stops the remaining chunks.
        /// </summary>
        private async Task ProcessInChunksAsync<T>(IEnumerable<T> items, Action<IList<T>> processChunk)
        {
            var chunks = items.Slice(ChunkSize).ToList();
            foreach (var chunk in chunks)
            {
                await Task.Factory.StartNew(() =>
                {
                    processChunk(chunk);
                }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
            }
        }

        public void RenameCollection(Guid collectionId, string newName)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    // An unknown id is ignored without error.
                    var collection = session.Get<Collection>(collectionId);

                    if (collection == null)
                    {
                        return;
                    }

                    collection.Name = newName;
                    session.Save(collection);

                    tx.Commit();
                }
            }
        }

        public Guid AddCollection(Collection collection)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return Guid.Empty;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    session.Save(collection);
                    tx.Commit();

                    return collection.Id;
                }
            }
        }

        /// <summary>
        /// Publishes LibraryChangedMessage after commit; the overload taking a Collection object
        /// publishes nothing.
        /// </summary>
        public Guid AddCollection(string collectionName, LibraryTypes collectionType, int sequence)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return Guid.Empty;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    var playlist = new Collection { Name = collectionName, LibraryType = collectionType, Sequence = sequence };
                    session.Save(playlist);

                    tx.Commit();

                    _messenger.Publish(new LibraryChangedMessage());

                    return playlist.Id;
                }
            }
        }

        /// <summary>
        /// The lookup and the insert take the mutex separately, so two concurrent callers can both
        /// miss the lookup and create duplicates; if that happens TryFindCollection's
        /// SingleOrDefault will later throw.
        /// </summary>
        public Guid AddCollectionIfDoesntExist(string collectionName, LibraryTypes collectionType, int sequence)
        {
            Collection collection = null;

            if (TryFindCollection(collectionName, collectionType, out collection))
            {
                return collection.Id;
            }

            return AddCollection(collectionName, collectionType, sequence);
        }

        /// <summary>
        /// Matches on both name and library type, so the same name may exist once per type.
        /// </summary>
        private bool TryFindCollection(string collectionName, LibraryTypes collectionType, out Collection collection)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        collection = session.Query<Collection>()
                            .SingleOrDefault(c => c.Name == collectionName && c.LibraryType == collectionType);

                        tx.Commit();

                        return collection != null;
                    }

                }
            }

            collection = null;
            return false;
        }

        public void ClearDatabase()
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    session.CreateQuery("DELETE FROM SongCollectionMembership").ExecuteUpdate();
                    session.CreateQuery("DELETE FROM SongSegment").ExecuteUpdate();
                    session.CreateQuery("DELETE FROM Collection").ExecuteUpdate();
                    session.CreateQuery("DELETE FROM SerializedSongStructure")
                        .ExecuteUpdate();
                    session.CreateQuery("DELETE FROM Song").ExecuteUpdate();

                    tx.Commit();
                }
            }
        }

        public virtual CollectionInfo GetCollectionInfo(Guid collectionId)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    {
                        return session.Query<Collection>()
                            .Where(collection => collection.Id == collectionId)
                            .OrderBy(collection => collection.Sequence)
                            .Select(collection => new CollectionInfo
                            {
                                Id = collection.Id,
                                Name = collection.Name,
                                Sequence = collection.Sequence,
                                LibraryType = collection.LibraryType
                            })
                            .SingleOrDefault();
                    }

                }
            }

            return new CollectionInfo();
        }

        /// <summary>
        /// Library root collections are kept only when they match the requested type; ordinary
        /// collections are always returned.
        /// </summary>
        public virtual Task<IEnumerable<CollectionInfo>> GetCollectionInfos(LibraryTypes? libraryType = null)
        {
            // Unlike the write methods this runs on the default scheduler, so it can run alongside
            // queued updates, serialised only by the mutex.
            return Task.Factory.StartNew(() =>
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenSession())
                        {
                            return
                                session.Query<Collection>()
                                    .Where(collection => !collection.IsLibrary || libraryType == null || collection.LibraryType == libraryType)
                                    .OrderBy(collection => collection.Sequence)
                                    .Select(collection => new CollectionInfo
                                    {
                                        Id = collection.Id,
                                        Name = collection.Name,
                                        Sequence = collection.Sequence,
                                        LibraryType = collection.LibraryType
                                    })
                                    .ToList()
                                    .AsEnumerable();
                        }

                    }
                }

                return new List<CollectionInfo>();
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        public Task<List<Collection>> GetCollections(LibraryTypes? libraryType = null, bool eagerLoadSongs = false, bool includeLibraryRootCollection = false)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenSession())
                        using (var tx = session.BeginTransaction())
                        {
                            IQueryable<Collection> query = session.Query<Collection>();
                            // Root collections only when asked for, and only those of the given
                            // library type (any type when none is given).
                            query = query.Where(c => (includeLibraryRootCollection || !c.IsLibrary) &&
                                                     (libraryType == null ||
                                                     c.LibraryType == libraryType));
                            if (eagerLoadSongs)
                            {
                                // Eager fetching is required when songs are needed, because the
                                // session is closed before the caller touches the collection.
                                query = query.FetchMany(c => c.Songs).ThenFetch(s => s.Song);
                            }

                            var collections = query.ToList();
                            tx.Commit();

                            return collections;
                        }

                    }
                }

                return new List<Collection>();
            });
        }

        public Task<IList<Song>> GetSongs(Expression<Func<Song, Song>> selector)
        {
            return Task.Factory.StartNew<IList<Song>>(() =>
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenSession())
                        {
                            if (selector == null)
                            {
                                return session.Query<Song>().ToList();
                            }

                            return session.Query<Song>().Select(selector).ToList();
                        }

                    }
                }

                return new List<Song>();
            });
        }

        public List<Song> GetSongsWithoutArtwork()
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                        return session.Query<Song>().Select(SelectorForExcludingArtwork).ToList();
                }
            }

            return new List<Song>();
        }

        public IEnumerable<Song> GetSongsInCollection(Guid collectionId,
            Expression<Func<SongCollectionMembership, Song>> selector)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        // Materialised before Distinct so duplicates are removed in memory;
                        // results must not be lazy since the session is disposed on return.
                        var songsInCollection = session.Query<SongCollectionMembership>()
                            .Where(m => m.Collection.Id == collectionId)
                            .Select(selector ?? (m => m.Song))
                            .ToList()
                            .Distinct();

                        tx.Commit();

                        return songsInCollection;
                    }
                }
            }

            return new List<Song>();
        }

        /// <summary>
        /// Uses the caller's session and does not take the mutex; callers must already hold it.
        /// </summary>
        public IList<Song> GetCollectionSongs(Guid collectionId,
            Expression<Func<SongCollectionMembership, Song>> selector, ISession session)
        {
            if (BackgroundQueryManager.ShuttingDown)
            {
                return new List<Song>();
            }

            return
                session.Query<Collection>()
                    .Where(c => c.Id == collectionId)
                    .SelectMany(c => c.Songs)
                    .Select(selector ?? (s => s.Song))
                    .ToList();
        }

        public Task<IList<Song>> GetCollectionSongs(Guid collectionId,
            Expression<Func<SongCollectionMembership, Song>> selector)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenSession())
                        {
                            return GetCollectionSongs(collectionId, selector, session);
                        }

                    }
                }

                return new List<Song>();
            });
        }

        public void DeleteCollection(Guid collectionId)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    var playlist = session.Query<Collection>().FirstOrDefault(collection => collection.Id == collectionId);

                    if (playlist != null)
                    {
                        session.Delete(playlist);
                    }

                    tx.Commit();
                }
            }
        }

        public void DeleteCollections(IEnumerable<Guid> ids, IStatelessSession session)
        {
            var query = session.CreateQuery("delete from Collection where Id IN (:ids)");
            query.SetParameterList("ids", ids);
            query.ExecuteUpdate();
        }

        public void UpdateCollection(Collection collection)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    session.Update(collection);
                    tx.Commit();
                }

            }
        }

        /// <summary>
        /// Only the Sequence of collections that exist is changed, relying on the session flushing
        /// the tracked entities on commit; unknown ids are skipped. Each item issues two queries.
        /// </summary>
        public void UpdateCollections(IEnumerable<CollectionInfo> collections)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    var collectionAggregates = session.Query<Collection>();
                    foreach (var collection in collections)
                    {
                        if (collectionAggregates.Any(c => c.Id == collection.Id))
                        {
                            var coll = collectionAggregates.Single(c => c.Id == collection.Id);
                            coll.Sequence = collection.Sequence;
                        }
                    }

                    tx.Commit();
                }
            }
        }

        public Song GetSong(Guid songId, bool includeCollectionMembership = false)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    {
                        // Segments are always fetched eagerly because the session closes before
                        // the song is returned.
                        var songQuery =
                            session.QueryOver<Song>()
                                .Fetch(s => s.Segments)
                                .Eager;

                        if (includeCollectionMembership)
                        {
                            songQuery = songQuery.Fetch(s => s.CollectionMemberships).Eager;
                        }

                        var future = songQuery.Where(s => s.ID == songId).FutureValue();

                        return future.Value;
                    }
                }
            }

            return null;
        }

        public Task<Dictionary<Guid, string>> GetSongsWithoutStructure()
        {
            return Task.Factory.StartNew<Dictionary<Guid, string>>(() =>
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenSession())
                        {
                            try
                            {
                                var results =
                                    session.CreateSQLQuery("SELECT s.ID, s.[File] FROM Song s WHERE ID NOT IN (SELECT SongId FROM SerializedSongStructure)")
                                            .List();

                                var returnable = new Dictionary<Guid, string>();
                                foreach (var item in results)
                                {
                                    // Raw SQL rows come back as object arrays of ID and File; a
                                    // duplicate ID would make Add throw.
                                    returnable.Add(new Guid(((object[])item)[0].ToString()), ((object[])item)[1].ToString());
                                }

                                return returnable;
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }

                    }
                }

                return new Dictionary<Guid, string>();
            });
        }

        /// <returns>
        /// Returns true if song existed and false if it didn't.
        /// </returns>
        public bool UpdateSong(Guid songId, Action<Song> makeChanges, Action<Song, SongStructure> structureChanges = null)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = _sessionFactory.Value.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        var song = session.Get<Song>(songId);
                        if (song == null)
                        {
                            return false;
                        }

                        if (structureChanges != null)
                        {
                            var structure = session.Query<SerializedSongStructure>()
                                 .FirstOrDefault(s => s.SongId == songId);

                            if (structure != null)
                            {
                                var unpackedStructure = ConvertToSongStructure(structure);
                                structureChanges(song, unpackedStructure);
                                // The edited structure is serialised back to JSON, so changes to
                                // the object are persisted only through this assignment.
                                structure.Data = JsonConvert.SerializeObject(unpackedStructure);
                                session.SaveOrUpdate(structure);
                            }
                        }

                        makeChanges(song);

                        tx.Commit();

                        return true;
                    }
                }
            }

            return false;
        }

        public Task UpdateSongAsync(Guid songId, Action<Song> updater)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenSession())
                        using (var tx = session.BeginTransaction())
                        {
                            // Get returns null for an unknown id and the updater is called with it
                            // anyway, so updaters must handle null.
                            var song = session.Get<Song>(songId);
                            updater(song);
                            tx.Commit();
                        }
                    }
                }
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
        }

        public void AddToCollection(IEnumerable<QueuedFile> songs, Guid collectionId)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        // Single throws if the collection does not exist, rolling back the whole
                        // batch.
                        var collection = session.Query<Collection>().Single(c => c.Id == collectionId);
                        var idsOfSongsInCollection = session.Query<SongCollectionMembership>()
                            .Where(m => m.Collection == collection)
                            .Select(m => m.Song.ID)
                            .ToHashSet();

                        // Files without a song and songs already in the collection are skipped, so
                        // the call is idempotent; duplicates within the input are not filtered.
                        foreach (var song in songs
                            .Where(s => s.Song != null && !idsOfSongsInCollection.Contains(s.Song.ID)))
                        {
                            var songMembership = new SongCollectionMembership
                            {
                                Song = song.Song,
                                Collection = collection
                            };
                            session.Save(songMembership);
                        }

                        tx.Commit();
                    }
                }
            }
        }

        public Task AddToCollectionAsync(QueuedFile song, Guid collectionId)
        {
            return Task.Factory.StartNew(() =>
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenSession())
                        using (var tx = session.BeginTransaction())
                        {
                            AddToCollection(song, collectionId, session);
                            tx.Commit();
                        }
                    }
                }
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
        }

        /// <summary>
        /// Database errors are swallowed so a failed membership insert does not abort the
        /// surrounding song insert.
        /// </summary>
        private void AddToCollection(QueuedFile song, Guid collectionId, ISession session)
        {
            try
            {
                var collection = session.Query<Collection>().SingleOrDefault(c => c.Id == collectionId);

                if (collection != null)
                {
                    var idsOfSongsInCollection = GetCollectionSongs(collectionId, m => new Song { ID = m.Song.ID}, session)
                        .Select(m => m.ID)
                        .ToHashSet();

                    if (song.Song != null && !idsOfSongsInCollection.Contains(song.Song.ID))
                    {
                        var songMembership = new SongCollectionMembership
                        {
                            Song = song.Song,
                            Collection = collection
                        };
                        session.Save(songMembership);
                    }
                }
            }
            catch (GenericADOException)
            {
            }
        }

        public void RemoveFromCollection(IEnumerable<QueuedFile> songs, Guid collectionId)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        List<SongCollectionMembership> membershipsToRemove;
                        // Below 30 songs one query per song is used; larger sets load every
                        // membership into memory and filter there, trading memory for query count.
                        if (songs.Count() < 30)
                        {
                            membershipsToRemove = new List<SongCollectionMembership>();
                            foreach (var song in songs.Where(s => s.Song != null))
                            {
                                var membershipsList = session.Query<SongCollectionMembership>()
                                   .Where(c => c.Collection.Id == collectionId && c.Song == song.Song)
                                   .ToList();

                                membershipsToRemove.AddRange(membershipsList);
                            }
                        }
                        else
                        {
                            var songIdsSet = songs.Where(s => s.Song != null).Select(s => s.Song.ID).ToHashSet();
                            membershipsToRemove = session.Query<SongCollectionMembership>()
                                .ToList()
                                .Where(c => c.Collection.Id == collectionId && songIdsSet.Contains(c.Song.ID))
                                .ToList();
                        }

                        foreach (var songCollectionMembership in membershipsToRemove)
                        {
                            session.Delete(songCollectionMembership);
                        }

                        var songIds = songs.Where(s => s.Song != null).Select(s => s.Song.ID);
                        // Songs left in no other collection are deleted through the song manager;
                        // the returned task is not awaited, so the deletion is not part of this
                        // transaction.
                        RemoveSongsWhichArentInAnyOtherCollections(songIds, collectionId);

                        try
                        {
                            tx.Commit();
                        }
                        catch (StaleStateException sse)
                        {
                            Tracing.TraceHandledError(sse);
                        }
                    }
                }
            }
        }

        public void RemoveFromCollections(IEnumerable<Guid> songIds, IEnumerable<Guid> collectionIds)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    // The deletes reach the database when the transaction commits.
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        List<SongCollectionMembership> membershipsToRemove;
                        if (songIds.Count() < 30)
                        {
                            var songIdsList = songIds.ToList();
                            var collectionIdsList = collectionIds.ToList();
                            membershipsToRemove = session.Query<SongCollectionMembership>()
                                .Where(c => songIdsList.Contains(c.Song.ID) && collectionIdsList.Contains(c.Collection.Id))
                                .ToList();
                        }
                        else
                        {
                            var songIdsSet = songIds.ToHashSet();
                            var collectionIdsSet = collectionIds.ToHashSet();
                            membershipsToRemove = session.Query<SongCollectionMembership>()
                                .ToList()
                                .Where(c => songIdsSet.Contains(c.Song.ID) && collectionIdsSet.Contains(c.Collection.Id))
                                .ToList();
                        }

                        foreach (var songCollectionMembership in membershipsToRemove)
                        {
                            session.Delete(songCollectionMembership);
                        }

                        tx.Commit();
                    }
                }
            }
        }

        public Task RemoveFromCollectionsAsync(IEnumerable<Guid> songIds, IEnumerable<Guid> collectionIds)
        {
            // The inputs are copied before queueing so later changes to the caller's sequences do
            // not affect the queued work.
            var songIdsList = songIds.ToList();
            var collectionIdsList = collectionIds.ToList();
            return Task.Factory.StartNew(() =>
            {
                RemoveFromCollections(songIdsList, collectionIdsList);
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
        }

        public void EnsureSongInCollections(QueuedFile file)
        {
            if (file?.InitialCollectionIds == null)
            {
                return;
            }

            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        // Requires file.Song to be set; collection ids already linked are skipped
                        // so only missing memberships are added.
                        var existingMemberships = session.Query<SongCollectionMembership>()
                            .Where(c => c.Song.ID == file.Song.ID)
                            .ToList()
                            .Select(m => m.Collection.Id)
                            .ToHashSet();

                        foreach (var songCollectionId in file.InitialCollectionIds)
                        {
                            if (!existingMemberships.Contains(songCollectionId))
                            {
                                // Stub entities carrying only ids are used as references, avoiding
                                // loading the song and collection.
                                var collectionMembership = new SongCollectionMembership
                                {
                                    Song = new Song { ID = file.Song.ID },
                                    Collection = new Collection { Id = songCollectionId }
                                };
                                session.SaveOrUpdate(collectionMembership);
                            }
                        }

                        tx.Commit();
                    }
                }
            }
        }

        Task RemoveSongsWhichArentInAnyOtherCollections(IEnumerable<Guid> songIds, Guid collectionId)
        {
            IEnumerable<Guid> otherCollectionSongIds;
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    // The returned task is never started, so anyone awaiting it would wait
                    // forever.
                    return new Task(() => { });
                }

                using (var session = SessionFactory.OpenStatelessSession())
                {
                    // Ids of songs belonging to any other collection; songs not in that set will
                    // be deleted.
                    otherCollectionSongIds = session.Query<SongCollectionMembership>()
                        .Where(m => m.Collection.Id != collectionId)
                        .Select(m => m.Song.ID)
                        .ToList()
                        .Distinct();
                }
            }

            var songsNotToDelete = otherCollectionSongIds.ToHashSet();

            var songIdsToDelete = songIds.Where(songId => !songsNotToDelete.Contains(songId));

            return _songManager.Delete(songIdsToDelete);
        }

        public SongStructure GetSongStructure(Guid songId)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenStatelessSession())
                    {
                        var accessor = session.Query<SerializedSongStructure>()
                             .FirstOrDefault(s => s.SongId == songId);

                        if (accessor != null)
                        {
                            var structure = ConvertToSongStructure(accessor);
                            return structure;
                        }

                        return null;
                    }
                }
            }

            return null;
        }

        public Task UpdateSongStructure(Guid songId, SongStructure songStructure)
        {
            return Task.Factory.StartNew(() =>
            {
                DoSongStructureUpdate(songId, songStructure);
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
        }

        private void DoSongStructureUpdate(Guid songId, SongStructure songStructure)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (BackgroundQueryManager.ShuttingDown)
                {
                    return;
                }

                using (var session = SessionFactory.OpenSession())
                using (var tx = session.BeginTransaction())
                {
                    DoSongStructureUpdate(songId, songStructure, session);
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// The song id serves as the key, so SaveOrUpdate replaces the existing row for that song
        /// or creates one.
        /// </summary>
        private void DoSongStructureUpdate(Guid songId, SongStructure songStructure, ISession session)
        {
            var accessor = new SerializedSongStructure
            {
                SongId = songId,
                Data = JsonConvert.SerializeObject(songStructure)
            };

            session.SaveOrUpdate(accessor);
        }

        public void DeleteSongCollectionMemberships(IEnumerable<Guid> ids, IStatelessSession session)
        {
            var query = session.CreateQuery("delete from SongCollectionMembership where ID IN (:ids)");
            query.SetParameterList("ids", ids);
            query.ExecuteUpdate();
        }

        private SongStructure ConvertToSongStructure(SerializedSongStructure serialized)
        {
            return JsonConvert.DeserializeObject<SongStructure>(serialized.Data);
        }

        private SerializedSongStructure SerializeSongStructure(SongStructure structure, Guid songId)
        {
            return new SerializedSongStructure
            {
                SongId = songId,
                Data = JsonConvert.SerializeObject(structure)
            };
        }

        /// <summary>
        /// Projects every listed column except artwork and segments so large picture data is not
        /// loaded; fields not listed stay at their defaults.
        /// </summary>
        public static readonly Expression<Func<Song, Song>> SelectorForExcludingArtwork = s => new Song
        {
            ID = s.ID,
            ArtistName = s.ArtistName,
            Album = s.Album,
            ClippedPeaksCount = s.ClippedPeaksCount,
            DateAdded = s.DateAdded,
            File = s.File,
            EnergySegmentsCount = s.EnergySegmentsCount,
            Genre = s.Genre,
            Grouping = s.Grouping,
            IsAnalyzed = s.IsAnalyzed,
            LastAnalyzedUtc = s.LastAnalyzedUtc,
            MainKey = s.MainKey,
            MainKeyConfidence = s.MainKeyConfidence,
            OverallEnergy = s.OverallEnergy,
            OverallVolume = s.OverallVolume,
            SecondKey = s.SecondKey,
            SecondKeyConfidence = s.SecondKeyConfidence,
            SongName = s.SongName,
            StandardPitch = s.StandardPitch,
            Tempo = s.Tempo,
            Year = s.Year,
            Comment = s.Comment,
        };

        /// <summary>
        /// Tries the current path first and only falls back to the original path when the file was
        /// renamed.
        /// </summary>
        private Song TryFindExistingSong(QueuedFile file, ISession session)
        {
            var song = FindSongByFileName(file.FullPath, session);

            if (song == null && file.WasRenamed)
            {
                song = FindSongByFileName(file.OriginalPath, session);
            }
            return song;
        }

        private Song FindSongByFileName(string filePath, ISession session)
        {
            var fileHash = PathUtilities.CreateFilePathHash(filePath);
            return session.Query<Song>().FirstOrDefault(s => s.FilePathHash == fileHash);
        }

        private void CacheEnergySegments(Song song, QueuedFile file)
        {
            if (file.SongAnalysisResult == null)
            {
                return;
            }

            // Energy segments are cached only when per-segment energy display is enabled.
            if (!Properties.Settings.Default.ShowPerSegmentEnergyLevels)
            {
                return;
            }

            var energySegments = file.SongAnalysisResult
                .EnergyLevelSegments
                .EmptyIfNull()
                .Select(s => new SongEnergySegment
                {
                    StartTime = s.StartTime.GetPreciseTimeSpanFromSeconds(),
                    EndTime = s.EndTime.GetPreciseTimeSpanFromSeconds(),
                    Energy = s.EnergyLevel
                })
                .ToList();
            _energySegmentCache.Add(song.ID, energySegments);
        }

        public IEnumerable<Song> GetSongsInLibrary(LibraryTypes libraryType)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        var songsInLibrary = session.Query<SongCollectionMembership>()
                            .Where(m => (int)m.Collection.LibraryType == (int)libraryType)
                            .Select(m => m.Song)
                            .ToList()
                            .Distinct();

                        tx.Commit();

                        return songsInLibrary;
                    }
                }
            }

            return new List<Song>();
        }

        /// <summary>
        /// The libraryType argument is not used in the query; the count covers all songs.
        /// </summary>
        public int GetSongsCount(LibraryTypes libraryType)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        var songsCount = session.Query<Song>().Count();

                        tx.Commit();

                        return songsCount;
                    }
                }
            }

            return 0;
        }

        public int GetSongsRecentlyAddedCount(LibraryTypes libraryType)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenSession())
                    using (var tx = session.BeginTransaction())
                    {
                        // Uses local time, matching the DateAdded values written by
                        // PopulateSongFromQueuedFile; the window is 24 hours.
                        var oneDayAgo = DateTime.Now.AddHours(-TimeInHoursThatSongConsideredIsRecentlyAdded);
                        var songsCount = session.Query<Song>().Where(s => s.DateAdded >= oneDayAgo).Count();

                        tx.Commit();

                        return songsCount;
                    }
                }
            }

            return 0;
        }

        public IEnumerable<SongForComparison> GetSongsOnlyInLibrary(LibraryTypes libraryType)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = SessionFactory.OpenStatelessSession())
                    {
                        // The left join keeps memberships whose collection is of another type;
                        // "collection.id is null" then selects memberships in the given type, and
                        // songs can appear once per such membership. A song with any membership
                        // in a collection of another type is left out.
                        var songsQuery = session.CreateSQLQuery(@"select song.ID, [File] from song
                                                            join songCollectionMembership membership
                                                            on song.id = membership.songid
                                                            left join collection
                                                            on collection.id = membership.collectionid
                                                            and collection.LibraryTypeId <> :libraryType
                                                            where collection.id is null
                                                            and not exists (select 1 from songCollectionMembership other
                                                                join collection otherCollection on otherCollection.id = other.collectionid
                                                                where other.songid = song.id and otherCollection.LibraryTypeId <> :libraryType)
                                                    ")
                            .AddScalar("ID", NHibernateUtil.Guid)
                            .AddScalar("File", NHibernateUtil.String)
                            .SetResultTransformer(Transformers.AliasToBean<SongForComparison>());
                        songsQuery.SetParameter("libraryType", (int)libraryType);
                        var songs = songsQuery.List<SongForComparison>();


                        return songs;
                    }
                }
            }

            return new List<SongForComparison>();
        }

        public async Task RemoveSongsFromLibrary(IEnumerable<Guid> songIds, LibraryTypes libraryType)
        {
            // Memberships in typed collections are removed, then the songs are deleted, then
            // root-collection memberships, before the change messages are published.
            var collectionIds = (await GetCollections(libraryType)).Select(c => c.Id).ToList();
            await RemoveFromCollectionsAsync(songIds, collectionIds);
            await _songManager.Delete(songIds);
            
            var libraryRootCollectionId = GetLibraryRootCollectionId(libraryType);
            await RemoveFromCollectionsAsync(songIds, new List<Guid> { libraryRootCollectionId });
            _messenger.Publish(new LibraryChangedMessage());
            _messenger.Publish(new SongsDeletedMessage());
        }

        public Task RemoveSongsWhichAreOnlyInLibrary(IEnumerable<Guid> songIds, LibraryTypes libraryType)
        {
            var songIdsOnlyInSelectedLibrary = GetSongsOnlyInLibrary(libraryType).Select(s => s.ID).ToHashSet();
            var songIdsToDelete = songIds.Where(songId => songIdsOnlyInSelectedLibrary.Contains(songId));
            return _songManager.Delete(songIdsToDelete);
        }

        /// <summary>
        /// This can be used to get a future where dictating where you'd like to restrict
        /// the result to songs that are in the given library type
        /// </summary>
        public Action<IQueryOver<Song, Song>> GetSongsInLibraryQuery(LibraryTypes libraryType)
        {
            SongCollectionMembership collectionMembership = null;
            Collection collection = null;

            return q =>
                    q.JoinAlias(song => song.CollectionMemberships, () => collectionMembership)
                    .JoinAlias(() => collectionMembership.Collection, () => collection)
                    .Where(() => collection.LibraryType == libraryType);
        }

        /// <summary>
        /// Adds a membership to the library's root collection only when the song is not already in
        /// a collection of that library type.
        /// </summary>
        private void EnsureSongInLibrary(Song song, LibraryTypes library, ISession session)
        {
            if (song == null)
            {
                throw new ArgumentNullException("song");
            }

            if (song.ID == Guid.Empty)
            {
                throw new ArgumentException("song.ID");
            }

            if (IsSongInLibrary(song.ID, library, session))
            {
                return;
            }

            var collectionId = GetLibraryRootCollectionId(library);

            // A stub collection with only its id is used as the reference; the root collection row
            // must already exist.
            var collection = new Collection { Id = collectionId };
            var collectionMembership = new SongCollectionMembership
            {
                Song = song,
                Collection = collection
            };

            session.Save(collectionMembership);
        }

        public void EnsureSongInLibrary(QueuedFile file)
        {
            if (file.Song == null)
            {
                throw new ArgumentNullException("file.Song");
            }

            if (file.Song.ID == Guid.Empty)
            {
                throw new ArgumentException("file.Song.ID");
            }

            if (!file.Library.HasValue)
            {
                return;
            }

            // Database errors such as a duplicate membership are swallowed.
            try
            {
                lock (BackgroundQueryManager.QueryMutex)
                {
                    if (!BackgroundQueryManager.ShuttingDown)
                    {
                        using (var session = SessionFactory.OpenSession())
                        using (var tx = session.BeginTransaction())
                        {
                            EnsureSongInLibrary(file.Song, file.Library.Value, session);
                            tx.Commit();
                        }
                    }
                }
            }
            catch (GenericADOException)
            {
            }
        }

        private bool IsSongInLibrary(Guid songId, LibraryTypes libraryType, ISession session)
        {
            return session.Query<SongCollectionMembership>()
                .Any(m => (int)m.Collection.LibraryType == (int)libraryType && m.Song.ID == songId);
        }
        
        public Guid GetLibraryRootCollectionId(LibraryTypes libraryType)
        {
            return LibraryType.GetLibraryId(libraryType);
        }
    }
}
