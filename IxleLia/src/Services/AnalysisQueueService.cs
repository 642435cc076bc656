/*
 * Keeps a queue of audio files, keyed by full path, that need audio analysis, key detection, tag
 * rewriting, removal of exported cue points or collection membership, and runs each one on a
 * background worker. Every add, reanalyse and folder entry point hands off to the AddFiles
 * scheduler and ends in AddOrReplaceQueuedFiles. That method merges requests into existing
 * entries, sets pending flags under each file's ProcessingLock and starts files that have work.
 * ProcessFile then repeats ProcessFileInternal, which takes and clears the flags on each pass, so
 * requests that arrive mid-run are handled by the same worker. The path map is guarded by _lock,
 * while the Files list is changed on UI schedulers.
 */
using Autofac;
using Autofac.Features.OwnedInstances;
using IxleLia.Analysis5.Contracts;
using IxleLia.Audio;
using IxleLia.Audio.Pioneer;
using IxleLia.Audio.Traktor;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.ProgressReporting;
using IxleLia.Helpers;
using IxleLia.Messages;
using IxleLia.Online;
using IxleLia.Query;
using IxleLia.Services;
using IxleLia.UI;
using IxleLia.UI.ViewModels;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IxleLia.Framework.Extensions;
using Song = IxleLia.Data.Song;

namespace IxleLia.Services
{
    using Query;

    internal class AnalysisQueueService : SongFileQueueService, IAnalysisQueueService
    {
        /// <summary>
        /// Raised by Pause and Resume through OnStateChanged, after IsPaused has already changed.
        /// </summary>
        public event EventHandler<EventArgs> StateChanged;

        /// <summary>
        /// The limit equals the logical processor count, so on an eight-core machine the count is
        /// 8.
        /// </summary>
        private static readonly int _processingConcurrency = Environment.ProcessorCount;
        /// <summary>
        /// Initial and maximum counts are both the processor count. Being static, the semaphore is
        /// shared by every instance of the service.
        /// </summary>
        private static readonly SemaphoreSlim _processingSemaphore = new(_processingConcurrency, _processingConcurrency);
        /// <summary>
        /// Removes errored files whose error is not permanent from the queue, then re-adds their
        /// paths grouped by library. Because the entries were removed, the re-add creates fresh
        /// QueuedFile objects, and those again skip analysis for songs the database already holds
        /// results for.
        /// </summary>
        public void RetryFailedFiles()
        {
            // ToList takes a snapshot first, so removing these entries from Files in
            // CancelAnalysis does not change the set being retried.
            var filesWithErrors = Files.Where(HasNonPermanentError).ToList();
            CancelAnalysis(filesWithErrors);
            var groupedByLibrary = filesWithErrors.GroupBy(x => x.Library);

            foreach (var filesGroup in groupedByLibrary)
            {
                var distinctFilePaths = filesGroup.Select(f => f.FullPath).Distinct();
                // A file with no library recorded is re-added to the IxleLia library. A null
                // collectionId means the re-added files join no collection.
                AddFiles(distinctFilePaths, filesGroup.Key.GetValueOrDefault(LibraryTypes.IxleLia), null);
            }
        }

        /// <summary>
        /// FileTooLong and DamagedFile count as permanent, so those files stay in the error state
        /// and are not retried.
        /// </summary>
        private static bool HasNonPermanentError(QueuedFile file)
        {
            return file.Status == QueuedFileStatus.Error && file.ErrorType != AnalysisErrorType.FileTooLong &&
                   file.ErrorType != AnalysisErrorType.DamagedFile;
        }

        #region Fields
        /// <summary>
        /// Maps each full path to the single live QueuedFile for it. A repeated request for the
        /// same path is merged into this entry instead of creating a second one. Guarded by _lock.
        /// </summary>
        private readonly Dictionary<string, QueuedFile> _queuedFilesByPath = new();

        /// <summary>
        /// Lazy, so the NHibernate session factory is only built on the first database lookup.
        /// </summary>
        private readonly Lazy<ISessionFactory> _sessionFactory;
        private readonly AudioAnalyser _audioAnalyser;
        private readonly IKeyDetectionService _keyDetectionService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ISongEnergySegmentCache _energySegmentCache;
        private readonly Framework.Messenger _messenger;
        private readonly IFileAnalysisTaskProvider _analysisTaskProvider;
        private readonly ITraktorModifiedDateService _traktorDateModifiedService;
        private readonly ITraktorXmlFileWriter _traktorXmlFileWriter;
        private readonly IPioneerXmlFileWriter _pioneerXmlFileWriter;
        private readonly ICollectionManager _collectionManager;
        private bool _isPaused;
        /// <summary>
        /// Guards _queuedFilesByPath and the progress average over Files. It is also passed to
        /// UpdateFile so that call can synchronise on the same object.
        /// </summary>
        private object _lock = new();
        #endregion

        public AnalysisQueueService(Lazy<ISessionFactory> sessionFactory,
            AudioAnalyser audioAnalyser,
            IKeyDetectionService keyDetectionService,
            ISettingsProvider settingsProvider,
            ISongEnergySegmentCache energySegmentCache,
            Messenger messenger,
            IFileAnalysisTaskProvider analysisTaskProvider,
            ITraktorModifiedDateService traktorDateModifiedService,
            ITraktorXmlFileWriter traktorXmlFileWriter,
            IPioneerXmlFileWriter pioneerXmlFileWriter,
            ICollectionManager collectionManager)
        {
            _sessionFactory = sessionFactory;
            _audioAnalyser = audioAnalyser;
            _keyDetectionService = keyDetectionService;
            _settingsProvider = settingsProvider;
            _energySegmentCache = energySegmentCache;
            _messenger = messenger;
            _analysisTaskProvider = analysisTaskProvider;
            _traktorDateModifiedService = traktorDateModifiedService;
            _traktorXmlFileWriter = traktorXmlFileWriter;
            _pioneerXmlFileWriter = pioneerXmlFileWriter;
            _collectionManager = collectionManager;

            // AnalyseNewAudioFilesMessage is handled on the default scheduler, off the publishing
            // thread. Files announced this way always go into the IxleLia library.
            _messenger.Messages<AnalyseNewAudioFilesMessage>().ObserveOn(Scheduler.Default)
                .Subscribe(HandleAnalyseNewAudioFiles);
        }

        /// <summary>
        /// The flag is set before the analyser pauses, so IsPaused already reads true while pausing
        /// is under way.
        /// </summary>
        public void Pause()
        {
            _isPaused = true;
            _audioAnalyser.Pause();
            OnStateChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The analyser resumes before the flag clears. The Traktor check then republishes
        /// TraktorOpenMessage if export is on and Traktor is still running.
        /// </summary>
        public void Resume()
        {
            _audioAnalyser.Resume();
            _isPaused = false;
            OnStateChanged(EventArgs.Empty);
            CheckIfPauseIsNecessary();
        }

        /// <summary>
        /// Runs on the AddFiles scheduler, so the caller is not blocked by database reads. IDs with
        /// no matching song are skipped, and the published count covers found songs only. Retag is
        /// on and cue point deletion is off.
        /// </summary>
        public void ReanalyseSongs(IList<Guid> songIds, bool reanalyseAudio = true)
        {
            
            Task.Factory.StartNew(
                () =>
                {
                    // ToList drains the lazy iterator, so the QueryMutex lock and the stateless
                    // session are released before the queue is touched.
                    var files = CreateQueuedFilesForSongs(songIds).ToList();
                    _messenger.Publish((new AnFilesReanlysisCommand()
                    {
                        Count=files.Count(),
                    }));
                    AddOrReplaceQueuedFiles(files, reanalyseAudio, true, false);
                }, Schedulers.AddFiles);
        }

        /// <summary>
        /// Files passed in may already be entries in the path map. In that case
        /// AddOrReplaceQueuedFiles keeps the existing entry and only adds the new pending flags to
        /// it.
        /// </summary>
        public void ReanalyseQueuedFiles(IList<QueuedFile> files, bool reanalyseAudio = true)
        {
            if (files == null)
                return;

            Task.Factory.StartNew(
                () =>
                    {
                        _messenger.Publish(new AnFilesReanlysisCommand()
                        {
                            Count = files.Count()
                        });
                        AddOrReplaceQueuedFiles(files, reanalyseAudio, true, false);
                    }, Schedulers.AddFiles);
            
        }

        /// <summary>
        /// Raised from whichever thread the analyser reports progress on. It carries the average
        /// progress over every entry in Files, with analysed files counted as 100.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> AnalisysQueueProgressChanged;

        /// <summary>
        /// When reanalyseAudio is false this is a retag, but songs without overall energy are still
        /// fully analysed, because AddOrReplaceQueuedFiles forces analysis for them.
        /// </summary>
        public void ReanalyseAllSongs(bool reanalyseAudio)
        {
            Task.Factory.StartNew(
                () =>
                    {
                        IEnumerable<QueuedFile> filesToReanalyse = CreateQueuedFilesForAllSongsInLANRAVANLibrary();
                        _messenger.Publish(new AnFilesReanlysisCommand()
                        {
                            Count = filesToReanalyse.Count()
                        });
                        AddOrReplaceQueuedFiles(filesToReanalyse,reanalyseAudio, true, false);
                    }, Schedulers.AddFiles);

        }

        /// <summary>
        /// Requests only cue point deletion: no analysis and no retag. Passing
        /// skipAnalysisIfInDatabase changes nothing here, because it only turns off analysis and
        /// retag, and both are already off. If nothing else is pending, ProcessFileInternal runs
        /// only its RemoveCuePoints branch.
        /// </summary>
        public void RemoveExportedCuePoints(IList<QueuedFile> files)
        {
            Task.Factory.StartNew(() => AddOrReplaceQueuedFiles(files, false, false, true, true), Schedulers.AddFiles);
        }

        /// <summary>
        /// This is a lazy iterator. The QueryMutex lock and the stateless session stay held across
        /// each yield until enumeration ends, so callers should drain it at once. It yields nothing
        /// after BackgroundQueryManager reports shutdown.
        /// </summary>
        private IEnumerable<QueuedFile> CreateQueuedFilesForSongs(IList<Guid> songIds)
        {
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = _sessionFactory.Value.OpenStatelessSession())
                    {
                        foreach (var songId in songIds)
                        {
                            var song = session.Get<Song>(songId);
                            if (song != null)
                            {
                                var queuedFile = new QueuedFile(song.File);
                                queuedFile.RecordSong(song);
                                yield return queuedFile;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one queue entry per song returned by GetSongsWithoutArtwork, ordered by ID.
        /// ToList fixes the result, so the count in the published command and the later enumeration
        /// see the same entries.
        /// </summary>
        private IEnumerable<QueuedFile> CreateQueuedFilesForAllSongsInLANRAVANLibrary()
        {
            return _collectionManager.GetSongsWithoutArtwork()
                .OrderBy(s => s.ID)
                .Select(s =>
                {
                    var file = new QueuedFile(s.File);
                    file.RecordSong(s);
                    return file;
                })
                .ToList();
        }
        /// <summary>
        /// Pairs every file with null cue points, so no imported cue points are applied.
        /// </summary>
        private void AddOrReplaceQueuedFiles(IEnumerable<QueuedFile> filesToReanalyse, bool reanalyseAudio, bool retag, bool deleteCuePoints, bool skipAnalysisIfInDatabase=false)
        {
            AddOrReplaceQueuedFiles(filesToReanalyse.Select(x => (x, (List<CuePoint>)null)), reanalyseAudio, retag, deleteCuePoints, skipAnalysisIfInDatabase);
        }
        /// <summary>
        /// Works in chunks of ChunkSize. Each chunk is merged into the map under _lock, then the
        /// new entries are added to Files on the UI thread. Missing files are gathered across all
        /// chunks and published once at the end. reanalyseAudio requests audio analysis, retag
        /// requests tag rewriting, deleteCuePoints requests cue point removal, and
        /// skipAnalysisIfInDatabase drops both analysis and retag for songs that already have
        /// energy results.
        /// </summary>
        private void AddOrReplaceQueuedFiles(IEnumerable<(QueuedFile, List<CuePoint>)> filesToReanalyse, bool reanalyseAudio, bool retag, bool deleteCuePoints, bool skipAnalysisIfInDatabase = false)
        {
            var missingFiles = new List<MissingFile>();

            var filesToReanalyseList = filesToReanalyse.ToList();
            // Used only by the preload estimate below.
            var librarySongCount = _collectionManager.GetSongsCount(LibraryTypes.IxleLia);
            bool preloadSongs = false;

            // For really large imports, load all songs first
            if ((double)filesToReanalyseList.Count * (double)(librarySongCount + filesToReanalyseList.Count) >= 200d * librarySongCount)
            {
                // With L library songs and n incoming files, preloading is chosen when n*(L+n) >=
                // 200*L. For L = 10,000 and n = 1,000: 11,000,000 >= 2,000,000, so all songs load
                // once. For n = 100: 1,010,000 < 2,000,000, so each file opens its own session. An
                // empty library always preloads. Doubles keep the product from overflowing int.
                preloadSongs = true;
            }

            List<Song> existingSongList = null;

            if (preloadSongs)
            {
                // Incoming files are matched against this list by path in the dictionary overload
                // of TryFindExistingSong.
                existingSongList = _collectionManager.GetSongsWithoutArtwork();
            }
            
            Dictionary<string, Song> songLookup = null;

            if (existingSongList != null)
            {
                songLookup = new Dictionary<string, Song>();
                foreach (var song in existingSongList)
                {
                    // Add throws on a duplicate path, so the preloaded song list must hold each
                    // file path at most once.
                    songLookup.Add(song.File, song);
                }
            }

            // _lock is taken once per chunk, so the progress handler and CancelAnalysis get turns
            // between chunks, and Files grows one chunk at a time.
            foreach (var chunk in filesToReanalyseList.Slice(ChunkSize))
            {
                var filesToAdd = new List<QueuedFile>(); // Files that need to be added to the queue
                var filesToStartProcessing = new List<QueuedFile>(); // Files that need to start processing
                Dictionary<string, QueuedFile> oldFiles = new Dictionary<string, QueuedFile>();

                lock (_lock)
                {
                    // Snapshot taken before this chunk changes the map, so files replaced by this
                    // chunk can later be taken out of the UI list.
                    oldFiles = new Dictionary<string, QueuedFile>(_queuedFilesByPath);
                    foreach (var chunkInfo in chunk)
                    {
                        var file = chunkInfo.Item1;
                        var cuePoints = chunkInfo.Item2;
                        // The file reference we have to the song seems to be missing so ignore song reference
                        if (file.Song != null && !File.Exists(file.FullPath))
                        {
                            // The report carries a ReanalyseSongsMessage to replay once the file
                            // is found; TagOnly is the opposite of reanalyseAudio. Files with no
                            // Song are not checked for existence here.
                            missingFiles.Add(new MissingFile
                            {
                                SongId = file.Song.ID,
                                SongName = file.Song.SongName,
                                FileName = file.FullPath,
                                MessageToPublishWhenFound = new ReanalyseSongsMessage
                                {
                                    SongIds = new[] {file.Song.ID},
                                    TagOnly = !reanalyseAudio,
                                }
                            });
                            // A missing file gets no map entry, no flags and no UI entry.
                            continue;
                        }

                        var preventProcessing = false;
                        // Read from the incoming object before it may be swapped for the queued
                        // entry, so these IDs can be merged into that entry.
                        var initialCollectionIds = file.InitialCollectionIds;

                        // See if we already have the same exact file in the queue.  If so, add the collections the user wants this added to
                        if (_queuedFilesByPath.ContainsKey(file.FullPath))
                        {
                            // The incoming object is replaced by the one already queued, so later
                            // flags and state apply to the existing entry and it is not added a
                            // second time.
                            file = _queuedFilesByPath[file.FullPath];
                            if (initialCollectionIds != null)
                            {
                                if (file.InitialCollectionIds == null)
                                {
                                    file.InitialCollectionIds = new List<Guid>();
                                }

                                // Merge the two lists
                                var currentIds = file.InitialCollectionIds.ToHashSet();

                                foreach (var newId in initialCollectionIds)
                                {
                                    if (!currentIds.Contains(newId))
                                    {
                                        file.InitialCollectionIds.Add(newId);
                                        currentIds.Add(newId);
                                    }
                                }
                            }

                            // Despite its name, this flag does not stop the existing entry from
                            // starting below if it now has pending work. It only keeps the entry
                            // out of filesToAdd and out of the Completed shortcut.
                            preventProcessing = true;
                        }

                        // A file already in the queue only gets a song lookup when it has none
                        // yet; a database session is opened per file when no preload was done.
                        if (!preventProcessing || file.Song == null)
                        {
                            Song foundSong = null;

                            if (songLookup != null)
                            {
                                foundSong = TryFindExistingSong(file, songLookup);
                            }
                            else
                            {
                                // The session is disposed right after the lookup.
                                // FindSongByFileName loads Segments eagerly, so the song is still
                                // usable afterwards.
                                using (var db = _sessionFactory.Value.OpenSession())
                                {
                                    foundSong = TryFindExistingSong(file, db);
                                }
                            }

                            if (foundSong != null)
                            {
                                file.RecordSong(foundSong);
                            }
                        }

                        // Per-file copies, so a change made for one file does not carry over to
                        // the next file in the loop.
                        var analyze = reanalyseAudio;
                        var retagFile = retag;
                        // Tag-only requests still force full analysis when the song has no overall
                        // energy, because retagging needs those results.
                        if (!analyze && retag && FileNeedsAnalysis(file))
                        {
                            analyze = true;
                        }

                        // New additions skip both analysis and retagging for songs already
                        // analysed or files currently being processed.
                        if (skipAnalysisIfInDatabase)
                        {
                            if (!FileNeedsAnalysis(file) || file.IsProcessing)
                            {
                                analyze = false;
                                retagFile = false;
                            }
                        }

                        bool startProcessing;

                        // Mark the file as pending action, starting it if necessary
                        lock (file.ProcessingLock)
                        {
                            if (retagFile)
                            {
                                file.PendingRetag = true;
                                file.PendingDeleteExportedCuePoints = false;
                            }

                            if (analyze)
                            {
                                // Audio analysis always implies a retag and cancels any pending
                                // cue point deletion.
                                file.PendingAudioAnalysis = true;
                                file.PendingDeleteExportedCuePoints = false;
                                file.PendingRetag = true;
                            }

                            // Checked after the retag and analysis blocks, so a deletion requested
                            // in the same call survives their clearing of the flag. For example,
                            // retag and deleteCuePoints both true leaves both flags pending.
                            if (deleteCuePoints)
                            {
                                file.PendingDeleteExportedCuePoints = true;
                            }

                            // Uses the caller's reanalyseAudio, not the local analyze, so
                            // collections are only added on calls that asked for analysis, and
                            // only once a Song is known.
                            if (reanalyseAudio && file.InitialCollectionIds != null && file.InitialCollectionIds.Count > 0 && file.Song != null)
                            {
                                file.PendingAddToCollections = true;
                            }

                            // A file already processing is not started again; its processing loop
                            // picks up the new pending flags on its next pass.
                            startProcessing = file.HasActionPending && !file.IsProcessing;
                        }

                        if (!preventProcessing)
                        {
                            filesToAdd.Add(file);
                        }
                        
                        if (startProcessing)
                        {
                            filesToStartProcessing.Add(file);
                        }
                        else if (!preventProcessing)
                        {
                            // Files needing no work are shown as completed straight away.
                            file.Status = QueuedFileStatus.Completed;
                        }

                        // Imported cue points are applied only when no analysis is pending, since
                        // analysis produces the structure itself.
                        if (!file.PendingAudioAnalysis)
                        {
                            if (cuePoints != null)
                            {
                                // SetCuePointsForFile runs synchronously up to its await of
                                // UpdateSongStructure. The structure is therefore rebuilt while
                                // _lock is held, and only the save may finish later.
                                SetCuePointsForFile(file, cuePoints);
                            }
                        }
                    }

                    foreach (var file in filesToAdd)
                    {
                        _queuedFilesByPath[file.FullPath] = file;
                    }

                    foreach (var file in filesToStartProcessing)
                    {
                        // The returned task is not awaited. The worker runs on the Analysis
                        // scheduler after this chunk's lock is released.
                        EnqueueFileProcessing(file);
                    }
                }

                // Old entries at the same path as a newly added file are removed from the UI list
                // so it holds one entry per path.
                var rewrittenOldFiles = filesToAdd.Select(f => oldFiles.GetValueOrDefault(f.FullPath, null)).Where(oldFile => oldFile != null);

                // Both list changes go to the low-priority UI scheduler after _lock is released,
                // so a worker may already be processing a file before it appears in Files.
                UpdateFilesListOnUIThread(filesToAdd);
                RemoveFilesListOnUIThread(rewrittenOldFiles.ToList());
                // Runs once per chunk, so a long import keeps reporting an open Traktor.
                CheckIfPauseIsNecessary();
            }
            // All missing files from every chunk are published in one message.
            if (missingFiles.Count > 0)
            {
                _messenger.Publish(new MissingFilesDetectedMessage()
                {
                    Files = missingFiles
                });
            }
        }

        /// <summary>
        /// Replaces the song's energy segments with segments spanning consecutive cue points, each
        /// with Energy 1, and saves the structure. Cue times are used in list order as seconds and
        /// are not sorted. With zero or one cue point, the old segments are still cleared and the
        /// empty structure is saved.
        /// </summary>
        private async void SetCuePointsForFile(QueuedFile file, List<CuePoint> cuePoints)
        {
            if (cuePoints == null || file.Song == null)
            {
                return;
            }

            // Delete the existing cue points
            var structure= _collectionManager.GetSongStructure(file.Song.ID);
            if (structure == null)
            {
                return;
            }

            // The last cue point only ends a segment, so n cue points give n - 1 segments; the
            // final one is stretched to the old structure's end if that is later, e.g. cues at 0,
            // 30, 60 s with an old end of 75 s give segments 0–30 and 30–75.
            var lastSegmentEndTime = structure.EnergySegments.LastOrDefault().EndTime;
            structure.EnergySegments.RemoveWhere(x => true);
            for (var index = 0; index + 1 < cuePoints.Count; index++)
            {
                var newSong = new SongEnergySegment()
                {
                    StartTime = TimeSpan.FromSeconds(cuePoints[index].Time), EndTime = TimeSpan.FromSeconds(cuePoints[index + 1].Time), Energy = 1,
                };
                if (index == cuePoints.Count - 2)
                {
                    newSong.EndTime = lastSegmentEndTime>newSong.EndTime? lastSegmentEndTime: newSong.EndTime;
                }

                structure.EnergySegments.Add(newSong);
            }
            // The method returns to its caller at this await, so the save can finish after
            // AddOrReplaceQueuedFiles has moved on.
            await _collectionManager.UpdateSongStructure(file.Song.ID, structure);
                

        }

        /// <summary>
        /// Returns without queueing anything when the message carries no files.
        /// </summary>
        private void HandleAnalyseNewAudioFiles(AnalyseNewAudioFilesMessage m)
        {
            if (!m.FileNamesAndCollections.EmptyIfNull().Any())
                return;

            AddFilesInternal(m.FileNamesAndCollections,LibraryTypes.IxleLia);
        }
        /// <summary>
        /// With no collectionId, each file gets an empty list. That counts as no collections,
        /// because PendingAddToCollections needs a non-empty list.
        /// </summary>
        public Task AddFiles(IEnumerable<string> fileNames, LibraryTypes libraryType,Guid? collectionId=null)
        {
            var collectionsToAddTo = collectionId.HasValue ? new List<Guid> { collectionId.Value } : new List<Guid>();
            // Duplicate and invalid paths are dropped first; every file gets its own copy of the
            // collection list.
            var filesInCollections = fileNames.Distinct().Where(fn => !FolderSearch.FilePathHasInvalidChars(fn))
                .ToDictionary(x => x, y => collectionsToAddTo.ToList());

            return AddFilesInternal(filesInCollections, libraryType);
        }

        /// <summary>
        /// The cue points travel with each path, but are applied only to files left without pending
        /// audio analysis. An example is a new file whose song already has energy results, because
        /// these adds skip analysis for songs already in the database.
        /// </summary>
        public Task AddFiles(List<(string, List<CuePoint>)> files, LibraryTypes libraryType, Guid? collectionId = null)
        {
            var collectionsToAddTo = collectionId.HasValue ? new List<Guid> { collectionId.Value } : new List<Guid>();
            // For duplicate paths only the first entry and its cue points are kept.
            var filesInCollections = files.GroupBy(f => f.Item1).Select(g => g.First()).Where(f => !FolderSearch.FilePathHasInvalidChars(f.Item1))
                .ToDictionary(x => x.Item1, x => (collectionsToAddTo.ToList(), x.Item2));

            return AddFilesInternal(filesInCollections, libraryType);
        }

        /// <summary>
        /// Pairs every path with null cue points.
        /// </summary>
        private Task AddFilesInternal(Dictionary<string, List<Guid>> filesInCollections, LibraryTypes libraryType)
        {
            return AddFilesInternal(filesInCollections.ToDictionary(x => x.Key, x => ((List<Guid>)x.Value, (List<CuePoint>)null)), libraryType);
        }
        /// <summary>
        /// Returns the AddFiles-scheduler task. The UI list updates are created AttachedToParent
        /// inside it, so the task completes only after they run. The analysis tasks are not
        /// attached, so awaiting it does not wait for analysis.
        /// </summary>
        private Task AddFilesInternal(Dictionary<string, (List<Guid>, List<CuePoint>)> filesInCollections, LibraryTypes libraryType)
        {
            return Task.Factory.StartNew(() =>
            {
                // The count is taken after duplicate and invalid paths have been removed.
                _messenger.Publish(new AnFilesAddedCommand()
                {
                    Count = filesInCollections.Count()
                });
                _messenger.Publish(new SwitchToAnalysisViewMessage());
                // Each new entry carries its collection IDs and library, which later decide
                // PendingAddToCollections and the library used on retry.
                var filesToReanalyse = filesInCollections.Select(fn => (new QueuedFile(fn.Key) { InitialCollectionIds = fn.Value.Item1, Library = libraryType }, fn.Value.Item2)).ToList();
                // New files are analysed and retagged, but skipped if the database already has
                // analysis for them.
                AddOrReplaceQueuedFiles(filesToReanalyse, true, true, false, true);
            }, Schedulers.AddFiles);
        }

        /// <summary>
        /// Does not pause anything itself. It only publishes TraktorOpenMessage when Traktor export
        /// is enabled and Traktor is running.
        /// </summary>
        private void CheckIfPauseIsNecessary()
        {
            if (_settingsProvider.ExportToTraktor && TraktorLibraryService.IsTraktorOpen())
            {
                _messenger.Publish(new TraktorOpenMessage());
            }
        }

        /// <summary>
        /// Fire and forget on the low-priority UI scheduler. AttachedToParent ties the task to an
        /// enclosing task when there is one, such as the AddFilesInternal task.
        /// </summary>
        private void UpdateFilesListOnUIThread(List<QueuedFile> filesToQueue)
        {
            Task.Factory.StartNew(() => Files.AddRange(filesToQueue), CancellationToken.None,
                TaskCreationOptions.AttachedToParent, Schedulers.UIThreadLowPriority);
        }

        private void RemoveFilesListOnUIThread(List<QueuedFile> filesToRemove)
        {
            Task.Factory.StartNew(() => Files.RemoveRange(filesToRemove), CancellationToken.None,
                TaskCreationOptions.AttachedToParent, Schedulers.UIThreadLowPriority);
        }

        /// <summary>
        /// A file with no Song yet always needs analysis. A file with a Song needs it only while
        /// OverallEnergy is null.
        /// </summary>
        private bool FileNeedsAnalysis(QueuedFile queuedFile)
        {
            if (queuedFile.Song != null)
            {
                return queuedFile.Song.OverallEnergy == null;
            }
                
            return true;
        }

        private static bool SongFileModifiedSinceDatabaseEntry(QueuedFile queuedFile)
        {
            // A one second margin tolerates timestamp rounding between the file system and the
            // stored analysis time.
            return File.GetLastWriteTimeUtc(queuedFile.FullPath) - queuedFile.Song.LastAnalyzedUtc > TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// IsProcessing and Queued are set under ProcessingLock, so a second call for the same file
        /// while it is running returns null.
        /// </summary>
        private Task EnqueueFileProcessing(QueuedFile file)
        {
            // Don't wait for the file to process if it's called from a background thread as it can block
            lock (file.ProcessingLock)
            {
                // Returns null, not a task, when nothing is pending or the file is already being
                // worked on; callers must allow for that.
                if (file.IsProcessing || !file.HasActionPending)
                {
                    return null;
                }

                file.IsProcessing = true;
                file.Status = QueuedFileStatus.Queued;
            }
            // Counted once per start and decremented once in ProcessFile's finally, however many
            // passes the loop makes.
            IncrementQueuedFileCount(file);
            var processFileTask = Task.Factory.StartNew(() =>
            {
                ProcessFile(file);
                return true;
            }, Schedulers.Analysis);
            // Published once the task is scheduled, which may be before it begins running.
            _messenger.Publish(new SongAddedToAnalysisMessage());
            return processFileTask;
        }

        /// <summary>
        /// Each pass of the loop consumes the pending flags. The loop ends when a pass finds none,
        /// which clears IsProcessing, or when a pass fails and returns false.
        /// </summary>
        private void ProcessFile(QueuedFile file)
        {
            // The semaphore caps concurrent heavy work at the processor count.
            using (var lck = new AutoSemaphoreSlimLock(_processingSemaphore, true))
            {
                try
                {
                    while (ProcessFileInternal(file, lck));
                }
                catch (Exception ex)
                {
                    // This is the outer exception handler that should never be hit so just try to cleanup the file so
                    // it can be re-analyzed later
                    lock (file.ProcessingLock)
                    {
                        file.IsProcessing = false;
                    }
                }
                finally
                {
                    // QueuedFileCount reaches zero only when no other started file is still
                    // counted, so the Traktor and Pioneer XML exports below are written once per
                    // batch instead of once per file.
                    DecrementQueuedFileCount(file);

                    // Update Traktor collection only when last file is processed
                    if (QueuedFileCount == 0)
                    {
                        _traktorXmlFileWriter.UpdateNow();
                        _pioneerXmlFileWriter.UpdateNow();
                    }
                }
            }
        }
        
        /// <summary>
        /// One pass. It copies the four pending flags and clears them under ProcessingLock, then
        /// works outside the lock so new requests can set flags in the meantime. Returning true
        /// makes ProcessFile run another pass to pick those up. On failure it clears all flags and
        /// IsProcessing, reports the error on the UI thread and returns false.
        /// </summary>
        private bool ProcessFileInternal(QueuedFile file, AutoSemaphoreSlimLock analysisLock)
        {
            bool retag;
            bool deleteExportedCuePoints;
            bool analyseAudio;
            bool addToCollections;
            lock (file.ProcessingLock)
            {
                retag = file.PendingRetag;
                deleteExportedCuePoints = file.PendingDeleteExportedCuePoints;
                analyseAudio = file.PendingAudioAnalysis;
                addToCollections = file.PendingAddToCollections;
                file.PendingAudioAnalysis = false;
                file.PendingDeleteExportedCuePoints = false;
                file.PendingRetag = false;
                file.PendingAddToCollections = false;
                // IsProcessing is cleared under the lock here, so a later request can start the
                // file again.
                if (!retag && !analyseAudio && !deleteExportedCuePoints && !addToCollections)
                {
                    file.Status = QueuedFileStatus.Completed;
                    file.IsProcessing = false;
                    return false;
                }
            }

            try
            {
                file.Status = QueuedFileStatus.Processing;

                var addedToCollectionsAlready = false;
                var retaggedAlready = false;
                var retagMetadataInNewTransaction = true;

                if (analyseAudio || retag)
                {
                    if (analysisLock != null)
                    {
                        analysisLock.Wait();
                    }

                    SongStructure songStructureResult = null;
                    if (analyseAudio)
                    {
                        var progressReporter = new ProgressReporter();
                        // Runs on whatever thread the analyser reports from; the first report
                        // moves Processing to ReadingFile. The average uses integer division. For
                        // example, three files at 100 (analysed), 33 and 0 give 133 / 3 = 44.
                        progressReporter.ProgressChanged += (sender, e) =>
                        {
                            if (file.Status == QueuedFileStatus.Processing)
                            {
                                file.Status = QueuedFileStatus.ReadingFile;
                            }

                            file.Progress = e.ProgressPercentage;
                            var analysisProgress = 0;
                            lock (_lock)
                            {
                                analysisProgress = Files.Count == 0
                                    ? 0
                                    : Files.Select(x => x.IsAnalyzed ? 100 : x.Progress).Sum() / Files.Count;
                            }
                            AnalisysQueueProgressChanged?.Invoke(this,
                                new ProgressChangedEventArgs(analysisProgress, null));
                        };

                        var analysisResultTask = AnalyzeSongAudio(progressReporter, file);
                        // Blocks this worker thread until analysis finishes; a cancelled result is
                        // recorded but not marked analysed.
                        var analysisResult = analysisResultTask.Result;
                        if (analysisResult != null && analysisResultTask.Status != TaskStatus.Canceled)
                        {
                            analysisResult.IsAnalyzed = true;
                        }

                        file.RecordAudioAnalysisResult(analysisResult);
                    }

                    if (!addedToCollectionsAlready)
                    {
                        // Read existing tags before writing
                        file.Tags = _analysisTaskProvider.ReadFileTags(file).Result;
                    }

                    if (analyseAudio)
                    {
                        if (analysisLock != null)
                        {
                            analysisLock.Release();
                        }

                        // Key detection and structure follow reading, so they see the tags read
                        // just above.
                        file.Status = QueuedFileStatus.DetectingKey;
                        SongAnalysisResult detectKeyResult = null;


                        // Key detection and structure run on the default scheduler and are waited
                        // on, keeping this worker blocked until both are done.
                        detectKeyResult = Task.Factory.StartNew(() =>
                        {
                            var task = DetectKey(file);
                            task.Wait();
                            return task.Result;
                        }, TaskScheduler.Default).Result;
                        file.RecordKeyDetectionResult(detectKeyResult);
                    }

                    if (analyseAudio || retag)
                    {
                        songStructureResult = null;
                        if (analyseAudio)
                        {
                            if (analysisLock != null)
                            {
                                analysisLock.Release();
                            }
                         
                            // The ?. leaves the result null when the provider returns nothing. In
                            // that case an existing Song is kept as it is.
                            songStructureResult = Task.Factory.StartNew(() => _analysisTaskProvider.GetSongStructure(file).Result?.Structure,
                                TaskScheduler.Default).Result;
                        }

                        // A new or copied song is built only when there is no song yet or a new
                        // structure exists; copying leaves the previous song object untouched.
                        if (file.Song == null || songStructureResult !=null)
                        {
                            var song = file.Song?.ShallowCopy() ?? new Song();
                            _collectionManager.PopulateSongFromQueuedFile(song, file, songStructureResult);
                            file.RecordSong(song);
                        }

                        file.Status = QueuedFileStatus.UpdatingFile;

                        // A tag-writing failure is held back until the song has been saved, so the
                        // database record is stored even if the file could not be rewritten. The
                        // exception is then rethrown into the outer catch, which marks the file as
                        // errored.
                        Exception rewriteException = null;
                        try
                        {
                            _analysisTaskProvider.RewriteTags(file, !deleteExportedCuePoints, songStructureResult);
                            if (deleteExportedCuePoints)
                            {
                                _analysisTaskProvider.RemoveCuePoints(file);
                            }
                        }
                        catch (Exception ex)
                        {
                            rewriteException = ex;
                        }

                        // Once we are finished with analysis and updating associated tags, update the database
                        _analysisTaskProvider.SaveSong(file, songStructureResult, analyseAudio).Wait();
                        retaggedAlready = true;

                        if (rewriteException != null)
                            throw rewriteException;

                        // Checking for null because updating the analyzed file date can break Traktor's removal check
                        if (file.Tags != null)
                        {
                            _analysisTaskProvider.UpdateFile(file, _lock).Wait();
                        }

                        _traktorDateModifiedService.WriteModifiedDateForTagEditing(file.FullPath);
                        // Waiting on the UI-thread task blocks this worker until
                        // SongRetaggedMessage has been published.
                        SendRetaggedMessage(file).Wait();
                    }
                }
                else if (deleteExportedCuePoints)
                {
                    file.Status = QueuedFileStatus.UpdatingFile;
                    _analysisTaskProvider.RemoveCuePoints(file);
                }

                // Skipped whenever this pass saved the song through the retag path. Otherwise
                // collections are ensured directly, and only for files that have a Song.
                if (!retaggedAlready && addToCollections && retagMetadataInNewTransaction && file.Song != null)
                {
                    _analysisTaskProvider.EnsureSongCollections(file);
                }

                file.Status = QueuedFileStatus.Completed;
            }
            catch (Exception ex)
            {
                // Clearing every flag also drops requests that arrived during this pass. The entry
                // stays idle until a new request starts it.
                lock (file.ProcessingLock)
                {
                    file.PendingAudioAnalysis = false;
                    file.PendingDeleteExportedCuePoints = false;
                    file.PendingRetag = false;
                    file.PendingAddToCollections = false;
                    file.IsProcessing = false;
                }

                Task.Factory.StartNew(() =>
                {
                    if (analyseAudio)
                    {
                        (Application.Current as App)
                            .IncrementAnalysisErrorsInSession();
                    }
                    // .Result and .Wait throw AggregateException, so the inner exception is
                    // reported when there is one, showing the actual cause.
                    UpdateItemWithError(file, ex.InnerException ?? ex);
                }, Schedulers.UIThread);
                return false;
            }
            finally
            {
                // Runs for both success and failure, so session counts include failed analyses.
                if (analyseAudio)
                {
                    (Application.Current as App).IncrementSongsAnalyzedInSession();
                    // Runs after every analysis pass, whether it succeeded or failed.
                    file.AnalysisCompleted();
                    if (file.Status == QueuedFileStatus.Completed || file.Status == QueuedFileStatus.Error)
                    {
                        IncrementAnalyzedFileCount();
                    }
                }
            }

            // Tells ProcessFile to run another pass, which checks for flags set while this pass
            // was working.
            return true;
        }

        private Task SendRetaggedMessage(QueuedFile file)
        {
            return Task.Factory.StartNew(() =>
                _messenger.Publish(new SongRetaggedMessage { FileName = file.FullPath }), CancellationToken.None,
                TaskCreationOptions.AttachedToParent, Schedulers.UIThreadLowPriority);
        }
        
        /// <summary>
        /// The file's CancellationToken is passed so a cancelled file can end analysis early. The
        /// caller checks for a Canceled task status before marking the result analysed.
        /// </summary>
        private Task<AudioAnalysisResult> AnalyzeSongAudio(ProgressReporter progressReporter, QueuedFile file)
        {
           return _audioAnalyser.AnalyzeFile(file.FullPath, progressReporter, file.CancellationToken, _settingsProvider.CacheWaveImage);
        }

        /// <summary>
        /// Reads file.Tags, which ProcessFileInternal sets with ReadFileTags before calling this,
        /// along with file.AudioAnalysis.
        /// </summary>
        private Task<SongAnalysisResult> DetectKey(QueuedFile file)
        {
            return _keyDetectionService
                .DetectKey(new DetectKeyParams(file.FullPath, file.AudioAnalysis, file.Tags));
        }

        private void CacheEnergySegments(Song song, QueuedFile file)
        {
            if (file.SongAnalysisResult == null)
                return;

            if (!_settingsProvider.ShowPerSegmentEnergyLevels)
                return;

            var analysisEnergies = file.SongAnalysisResult.EnergyLevelSegments.EmptyIfNull().Select(
                s =>
                    new SongEnergySegment
                    {
                        StartTime = TimeSpanHelper.GetPreciseTimeSpanFromSeconds(s.StartTime),
                        EndTime = TimeSpanHelper.GetPreciseTimeSpanFromSeconds(s.EndTime),
                        Energy = s.EnergyLevel
                    }).ToList();
            _energySegmentCache.Add(song.ID, analysisEnergies);
        }

        /// <summary>
        /// Looks up by the current path first, then by the original path if the file was renamed.
        /// Each lookup is a separate query in the given session.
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

        /// <summary>
        /// Dictionary keys use the default ordinal comparer, so a path matches only if its string
        /// equals the stored song.File exactly, including case.
        /// </summary>
        private Song TryFindExistingSong(QueuedFile file, Dictionary<string, Song> songLookup)
        {
            Song song = null;

            songLookup.TryGetValue(file.FullPath, out song);

            // Falls back to the pre-rename path so renamed files keep their database song.
            if (song == null && file.WasRenamed && file.OriginalPath != null)
            {
                songLookup.TryGetValue(file.OriginalPath, out song);
            }

            return song;
        }

        /// <summary>
        /// Matches on a hash of the path, not on the path itself. FutureValue().Value runs the
        /// query at once and returns null when no row matches.
        /// </summary>
        private Song FindSongByFileName(string filePath, ISession session)
        {
            var fileHash = PathUtilities.CreateFilePathHash(filePath);
            // Segments are fetched eagerly so the song can be used after the session closes.
            var song = session.QueryOver<Song>()
                .Fetch(s => s.Segments)
                .Eager
                .Where(s => s.FilePathHash == fileHash)
                .FutureValue().Value;

            return song;
        }

        protected void OnStateChanged(EventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The folder scan runs synchronously on the caller's thread. Only the AddFiles step that
        /// follows runs in the background.
        /// </summary>
        public Task AddFolder(string folderPath, LibraryTypes libraryType, Guid? collectionId = null)
        {
            var fileInfoList = FolderSearch.RecursiveScan(folderPath);
            var validFilePaths = new List<string>();
            foreach (var fileInfo in fileInfoList)
            {
                var filePath = fileInfo.Path;
                // If a filepath is included it shouldn't really have an invalid character.  Not sure, but ignore it just to be safe.
                if (!string.IsNullOrEmpty(filePath) && !FolderSearch.FilePathHasInvalidChars(filePath))
                {
                    // Only paths with an extension in the known music list are queued.
                    if (filePath.Contains(".")
                        && CommonConstants.MusicFileExtensions.Contains(Path.GetExtension(fileInfo.Path)))
                    {
                        validFilePaths.Add(filePath);
                    }
                }
            }

            return AddFiles(validFilePaths, libraryType, collectionId);
        }

        public bool IsPaused => _isPaused;

        /// <summary>
        /// Changes Files directly and so is meant for the UI thread. Removing entries from both
        /// Files and the path map means a later add for the same path creates a fresh entry.
        /// </summary>
        public void CancelAnalysis(IList<QueuedFile> queuedFiles)
        {
            foreach (var file in queuedFiles)
            {
                // Only files still counted as queued are decremented, keeping the queued count
                // from going below the real number.
                if (file.Status != QueuedFileStatus.Completed && file.Status != QueuedFileStatus.Error)
                {
                    DecrementQueuedFileCount(file);
                }

                file.CancelAnalysis();
            }

            // ReSharper disable once InconsistentlySynchronizedField
            // Call Update Now as we are still in UI thread and need to remove files from collection
            lock (_lock)
            {
                Files.RemoveRange(queuedFiles);
                foreach (var file in queuedFiles)
                {
                    // Removal is by path, so whatever entry the map holds for that path is
                    // dropped.
                    _queuedFilesByPath.Remove(file.FullPath);
                }
            }
        }
    }
}
