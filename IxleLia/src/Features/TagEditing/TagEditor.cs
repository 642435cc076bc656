using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using IxleLia.Audio;
using IxleLia.Audio.Tagging;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.Collections;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Query;
using IxleLia.Services;
using IxleLia.UI.Interactivity;
using IxleLia.UI.ViewModels;
using NHibernate;
using TagLib;

namespace IxleLia.Features.TagEditing
{
    /// <summary>
    /// View model for the tag editor grid. It queries songs in the background, builds one editable
    /// model per file path, and saves, undoes or renames through those models. The path-keyed
    /// lookup outlives each search, so unsaved edits survive a re-query of the same files.
    /// </summary>
    public class TagEditor : NotifyingObject
    {
        #region Member Variables

        private const int ViewBuffer = 20;

        private readonly ICollectionManager _collectionManager;
        private readonly Messenger _messenger;
        private readonly IFileUpdateManager _fileUpdateManager;
        private readonly IBackgroundQueryManager _backgroundQueryManager;
        private readonly ITraktorModifiedDateService _traktorModifiedDateService;
        private readonly ISupportedFilesService _supportedFileService;
        private readonly TagManipulatorFactory _tagManipulatorFactory;
        private readonly BufferedViewRangeService<Song> _bufferedRangeService;
        private readonly PictureCacheService _pictureCacheService;

        private readonly object _loadRangeLock = new object();
        private readonly object _tracksLock = new object();

        private bool _hasChanges;
        private int _deferChildPropertyChangedNotification;
        private bool _isSearching;
        private bool _showBusy;
        private TagEditorSongFilter _filter;
        private int _myid;
        private int _changesSongCount;

        private HashSet<string> _retaggedSongs = new HashSet<string>();

        private bool _pendingUpdateHasChanges;
        private bool _isViewVisible;
        private BackgroundQueryResult<object[]> _queryResult;
        private bool _changedFilters;
        private bool _pendingSearch = true;
        private List<EditableTrackTagsModel> _queriedItems;
        private BulkUpdateObservableCollection<Song> _pendingQueryResult;

        private readonly object _busyProgressLock = new object();

        private readonly object _pendingQueryResultLock = new object();

        private readonly object _editableTrackLookupLock = new object();

        private BackgroundQueryResult<object[]> _pendingQuery;
        private bool _isUpdating;
        private Tuple<int, int> _busyProgress = new Tuple<int, int>(0, 0);
        private Dictionary<string, EditableTrackTagsModel> _editableTrackLookup = new Dictionary<string, EditableTrackTagsModel>();
        private volatile bool _pauseTagReading;
        private ManualResetEvent _unpauseTagReadingEvent = new ManualResetEvent(false);

        #endregion

        #region Properties

        public ChildMonitoringBulkUpdateObservableCollection<EditableTrackTagsModel> Tracks { get; } =
            new ChildMonitoringBulkUpdateObservableCollection<EditableTrackTagsModel>();

        public string TagSearchString { get; set; }
        public Range LoadRange { get; set; } = new Range();

        #endregion

        #region Constructor

        public TagEditor(
            ICollectionManager collectionManager,
            Messenger messenger,
            IFileUpdateManager fileUpdateManager,
            IBackgroundQueryManager backgroundQueryManager,
            ITraktorModifiedDateService traktorModifiedDateService,
            ISupportedFilesService supportedFileService,
            TagManipulatorFactory tagManipulatorFactory,
            PictureCacheService pictureCacheService)
        {
            _collectionManager = collectionManager;
            _messenger = messenger;
            _fileUpdateManager = fileUpdateManager;
            _backgroundQueryManager = backgroundQueryManager;
            _traktorModifiedDateService = traktorModifiedDateService;
            _supportedFileService = supportedFileService;
            _tagManipulatorFactory = tagManipulatorFactory;
            _bufferedRangeService = new BufferedViewRangeService<Song>(ViewBuffer);
            _pictureCacheService = pictureCacheService;

            _filter = new TagEditorSongFilter(LibraryTypes.All, null, null, null, null);

            Tracks.ChildPropertyChanged += HandleChildPropertyChanged;

            SubscribeToMessages();

            // Only the millisecond part of the clock is used, so this value ranges from 0 to 999
            // and different instances can share it.
            _myid = DateTime.Now.Millisecond;
        }

        #endregion

        #region Dirty Tag Handling

        #region HasChanges

        public bool IsSearching
        {
            get => _isSearching;
            private set
            {
                _isSearching = value;
                RaisePropertyChanged(nameof(IsSearching));
            }
        }

        public bool ShowBusy
        {
            get => _showBusy;
            private set
            {
                _showBusy = value;
                RaisePropertyChanged(nameof(ShowBusy));
            }
        }

        public int ChangesSongCount
        {
            get => _changesSongCount;
            private set
            {
                if (_changesSongCount == value)
                {
                    return;
                }

                // HasChanges is raised only when the count moves between zero and non-zero. For
                // example, 2→3 raises ChangesSongCount only, while 0→1 raises both.
                var needsRaiseHasChanges = (value > 0) != (_changesSongCount > 0);
                _changesSongCount = value;
                RaisePropertyChanged(nameof(ChangesSongCount));

                if (needsRaiseHasChanges)
                {
                    RaisePropertyChanged(() => HasChanges);
                }
            }
        }

        public bool HasChanges => _changesSongCount > 0;

        /// <summary>
        /// Raising HasChanges once per track during a bulk undo would recount the whole lookup each
        /// time. While any deferral is held, recounts are only flagged. The last dispose runs a
        /// single recount. Nesting is counted with Interlocked.
        /// </summary>
        private IDisposable DeferHasChangesNotifications()
        {
            Interlocked.Increment(ref _deferChildPropertyChangedNotification);

            return new ActionDisposable(() =>
            {
                if (Interlocked.Decrement(ref _deferChildPropertyChangedNotification) == 0 && _pendingUpdateHasChanges)
                {
                    UpdateHasChanges();
                }
            });
        }

        private void HandleChildPropertyChanged(object sender, ChildPropertyChangedEventArgs e)
        {
            // When a track has changed, re-calculate whether the tag editor view has any changes to save
            if (!e.PropertyName.IsNullOrWhiteSpace() && e.PropertyName == nameof(EditableTrackTagsModel.HasChanges))
            {
                UpdateHasChanges();
            }
        }

        private void UpdateHasChanges()
        {
            if (_deferChildPropertyChangedNotification != 0)
            {
                _pendingUpdateHasChanges = true;
                return;
            }

            _pendingUpdateHasChanges = false;
            var changedSongCount = 0;
            lock (_editableTrackLookupLock)
            {
                foreach (var pair in _editableTrackLookup)
                {
                    if (pair.Value.HasChanges)
                    {
                        changedSongCount += 1;
                    }
                }
            }

            ChangesSongCount = changedSongCount;
        }

        #endregion

        private void SubscribeToMessages()
        {
            // Bursts of create/delete/collection messages are throttled to one refresh per second
            // of quiet, then handled on the UI thread.
            Observable.Merge<object>(
                    _messenger.Messages<SongCreatingMessage>(),
                    _messenger.Messages<SongDeletingMessage>(),
                    _messenger.Messages<CollectionChangedMessage>())
                .Throttle(TimeSpan.FromSeconds(1))
                .ObserveOnDispatcher()
                .Subscribe(_ => SongsChangedExternally());

            _messenger.Messages<SongRetaggedMessage>()
                .ObserveOnDispatcher()
                .Subscribe(HandleSongRetagged);
        }

        /// <summary>
        /// If a model exists for the file, it reloads and the retag marker is dropped. Otherwise
        /// the marker stays in _retaggedSongs, so a model still being built in GetTrackModels sees
        /// it and rebuilds.
        /// </summary>
        private void HandleSongRetagged(SongRetaggedMessage message)
        {
            EditableTrackTagsModel trackModelToReload = null;
            lock (_editableTrackLookupLock)
            {
                _retaggedSongs.Add(message.FileName);
                if (_editableTrackLookup.ContainsKey(message.FileName))
                {
                    trackModelToReload = _editableTrackLookup[message.FileName];
                }
            }

            if (trackModelToReload != null)
            {
                lock (_editableTrackLookupLock)
                {
                    _retaggedSongs.Remove(message.FileName);
                }
                trackModelToReload.OnRetagged();
            }
        }

        /// <summary>
        /// External library changes set a pending search, but the list is re-queried only if the
        /// view has loaded results and there are no unsaved edits to disturb. Otherwise the search
        /// waits until a later SearchSongs call.
        /// </summary>
        private void SongsChangedExternally()
        {
            _pendingSearch = true;

            if (_queriedItems is null)
            {
                return;
            }

            if (!HasChanges)
            {
                SearchSongs(false);
            }
        }

        #endregion

        #region View Events

        public void OnViewLoaded()
        {
            _isViewVisible = true;

            SearchSongs(true);
        }

        public void OnViewUnloaded()
        {
            _isViewVisible = false;
        }

        #endregion

        #region Undo/Save

        /// <summary>
        /// Undo reverts every model with recalculation deferred, then forces a fresh query because
        /// the pending flag is set by SearchSongs(true) only when the filter changed. A copy of the
        /// lookup is iterated so the lock is not held while models raise events.
        /// </summary>
        public void UndoChanges()
        {
            Dictionary<string, EditableTrackTagsModel> lookup;
            lock (_editableTrackLookupLock)
            {
                lookup = _editableTrackLookup.ToDictionary(entry => entry.Key, entry => entry.Value);
            }

            using (DeferHasChangesNotifications())
            {
                foreach (var pair in lookup)
                {
                    pair.Value.UndoChanges();
                }
            }

            SearchSongs(true);
        }

        public async System.Threading.Tasks.Task SaveChangedTracksAsync()
        {
            var changedTracks = new List<EditableTrackTagsModel>();
            lock (_editableTrackLookupLock)
            {
                foreach (var pair in _editableTrackLookup)
                {
                    if (pair.Value.HasChanges)
                    {
                        changedTracks.Add(pair.Value);
                    }
                }
            }

            if (!changedTracks.Any())
            {
                return;
            }

            await System.Threading.Tasks.Task.Run(() => SaveChanges(changedTracks));
        }

        /// <summary>
        /// For each track, the file is written first, then (if that worked) the database, then the
        /// artwork cache is cleared. HasPictureChanged is read before saving, because saving the model may reset it.
        /// </summary>
        private void SaveChanges(IList<EditableTrackTagsModel> changedTracks)
        {
            foreach (var track in changedTracks)
            {
                var updateArtwork = track.HasPictureChanged;

                var result = _fileUpdateManager.DoFileUpdate(
                    () => SaveChangesToTrack(track),
                    track.FileName,
                    true);

                // The library follows the file only once the file has been written.
                if (result.Status != FileUpdateStatus.Completed)
                {
                    continue;
                }

                SaveTagChangesToDatabase(track, updateArtwork);

                if (updateArtwork)
                {
                    _pictureCacheService.RemoveFromCache(track.SongId.ToString());
                }
            }
        }

        private void SaveTagChangesToDatabase(EditableTrackTagsModel track, bool updateArtwork)
        {
            _collectionManager.UpdateSong(
                track.SongId,
                song =>
                {
                    song.ArtistName = track.Artist;
                    song.Album = track.Album;
                    song.Genre = track.Genre;
                    song.Grouping = track.Grouping;
                    song.Year = track.Year;

                    // The key is saved only if it parses as Camelot. Otherwise the stored key is
                    // left unchanged.
                    if (CamelotKey.TryParseCamelot(track.Key, out var key))
                    {
                        song.MainKey = key;
                    }

                    song.OverallEnergy = track.Energy;
                    song.Tempo = track.Tempo;

                    // An empty title is not written to the database, so the song keeps its
                    // previous name there.
                    if (!string.IsNullOrWhiteSpace(track.Title))
                    {
                        song.SongName = track.Title;
                    }

                    song.Comment = track.Comments;

                    if (updateArtwork)
                    {
                        song.Artwork = new List<IPicture>{ track.Picture }.ToPictureBytes();
                    }
                },
                null);
        }

        private void SaveChangesToTrack(EditableTrackTagsModel track)
        {
            var fileName = track.FileName;
            track.SaveChanges();

            _traktorModifiedDateService.WriteModifiedDateForTagEditing(fileName);
        }

        private static void TraceException(string fileName, Exception ex)
        {
            Tracing.TraceHandledError(5, fileName, ex);
        }

        #endregion

        #region Actions

        public void DoReplace(string searchString, string replacementString, List<TagAccessor> selectedAccessors)
        {
            lock (_tracksLock)
            {
                foreach (var track in Tracks)
                {
                    // Get selected properties
                    foreach (var tagAccessor in selectedAccessors)
                    {
                        var value = tagAccessor.Getter(track);

                        if (value.Contains(searchString, StringComparison.CurrentCultureIgnoreCase))
                        {
                            value = value.Replace(searchString, replacementString, StringComparison.CurrentCultureIgnoreCase);
                            tagAccessor.Setter(track, value);
                        }
                    }
                }
            }
        }

        public void DoRemoveExtraSpaces(List<TagAccessor> selectedAccessors)
        {
            lock (_tracksLock)
            {
                foreach (var track in Tracks)
                {
                    // Get selected properties
                    foreach (var tagAccessor in selectedAccessors)
                    {
                        var value = tagAccessor.Getter(track);
                        if (!value.IsNullOrEmpty())
                        {
                            value = System.Text.RegularExpressions.Regex.Replace(value.Trim(), " {2,}", " ");
                            tagAccessor.Setter(track, value);
                        }
                    }
                }
            }
        }

        public void DoRemoveID3v1Tags()
        {
            lock (_tracksLock)
            {
                foreach (var track in Tracks)
                {
                    track.HasID3v1 = false;
                }
            }
        }

        // Renaming Files
        public System.Threading.Tasks.Task DoRenameFilesAsync(List<TagAccessor> selectedAccessors)
        {
            // Gather up the tracks and their new file names.
            var tracksWithNewNames = new List<TrackWithNewName>();
            // Tracks whose generated path equals the current path are skipped, so they are neither
            // renamed nor counted as conflicts.
            lock (_tracksLock)
            {
                tracksWithNewNames = Tracks.Select(t => new TrackWithNewName
                {
                    Track = t,
                    NewFileName = CreateNewFileName(t, selectedAccessors),
                    Directory = System.IO.Path.GetDirectoryName(t.FileName)
                })
                .Where(t => System.IO.Path.Combine(t.Directory, t.NewFileName) != t.Track.FileName)
                .ToList();
            }

            // Make sure that no new file names conflict with each other.
            if (tracksWithNewNames
                .GroupBy(n => new
                {
                    n.Directory,
                    n.NewFileName
                })
                .Where(g => g.Count() > 1)
                .ToList()
                .Any())
            {
                // Duplicate targets within one directory are rejected before any file is touched,
                // so a rename batch never partly overwrites itself.
                throw new IxleLiaException(
                    "Renaming files using the given tags will result in multiple files having the same name. Please choose extra tags to ensure that file names are unique.");
            }

            return System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var trackWithName in tracksWithNewNames)
                {
                    var newFileName = System.IO.Path.Combine(trackWithName.Directory, trackWithName.NewFileName);

                    _fileUpdateManager.DoFileUpdate(() =>
                    {
                        // The file is renamed first. The model and database are then pointed at
                        // the new path inside the same file-update scope.
                        var oldFileName = trackWithName.Track.FileName;
                        AudioFileHelpers.RenameAudioFile(oldFileName, newFileName);
                        trackWithName.Track.FileName = newFileName;
                        lock (_editableTrackLookupLock)
                        {
                            _editableTrackLookup.Remove(oldFileName);
                            _editableTrackLookup[newFileName] = trackWithName.Track;
                        }
                        SaveFileNameChangeDatabase(trackWithName.Track, newFileName);
                    }, trackWithName.Track.FileName, true);
                }
            });
        }

        private void SaveFileNameChangeDatabase(EditableTrackTagsModel track, string newFileName)
        {
            _collectionManager.UpdateSong(
                track.SongId,
                song =>
                {
                    song.File = newFileName;
                },
                null);
        }

        private string CreateNewFileName(EditableTrackTagsModel track, List<TagAccessor> selectedAccessors)
        {
            var fileExtension = System.IO.Path.GetExtension(track.FileName);
            // Selected tag values are joined with " - " in selection order. For example, Artist
            // and Title "A", "B" with a .mp3 file give "A - B.mp3". ChangeExtension replaces any
            // text after a final dot in the joined tags.
            var newFileName = string.Join(" - ", selectedAccessors.Select(a => a.Getter(track)));
            newFileName = string.Join("_", newFileName.Split(System.IO.Path.GetInvalidFileNameChars()));

            return System.IO.Path.ChangeExtension(newFileName, fileExtension);
        }

        #endregion

        #region Search/Query

        public void SetFiltersAndSearch(
            LibraryTypes selectedLibraryType,
            Guid? selectedCollectionId,
            CollectionType? selectdCollectionType = null,
            string tagSearch = null,
            IList<int> selectedEnergyLevels = null)
        {
            var filter = new TagEditorSongFilter(
                selectedLibraryType,
                selectedCollectionId,
                selectdCollectionType,
                tagSearch,
                selectedEnergyLevels);

            // Re-selecting an identical filter does not re-query.
            if (_filter == filter)
            {
                return;
            }

            _filter = filter;
            _pendingSearch = true;

            SearchSongs(true);
        }

        /// <summary>
        /// Runs only when a search is pending and the view is visible. If filters changed, the
        /// running query is cancelled. While a previous query is still in progress, it retries
        /// every second on the calling synchronization context.
        /// </summary>
        private void SearchSongs(bool changedFilters)
        {
            if (changedFilters)
            {
                // Kept in a field so a deferred retry (changedFilters=false) still knows to cancel
                // the old query.
                _changedFilters = true;
            }

            if (!_pendingSearch || !_isViewVisible)
            {
                return;
            }

            if (_changedFilters)
            {
                _queryResult?.Cancel();
            }

            if (_queryResult?.HasCompleted == false)
            {
                System.Threading.Tasks.Task.Delay(1000).ContinueWith(t => SearchSongs(false), System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                return;
            }

            _pendingSearch = false;
            _changedFilters = false;

            if (!IsSearching)
            {
                BusyProgress = null;
                IsSearching = true;
            }

            if (changedFilters)
            {
                ShowBusy = true;
            }

            var searchModifiers = GetSearchModifiers();

            // Projection order must match the p[index] casts in the completion handler below.
            // Adding or reordering a column means updating both places.
            var songProjections = new Expression<Func<Song, object>>[]
                                  {
                                      s => s.ID,
                                      s => s.ArtistName,
                                      s => s.Album,
                                      s => s.ClippedPeaksCount,
                                      s => s.DateAdded,
                                      s => s.File,
                                      s => s.EnergySegmentsCount,
                                      s => s.Genre,
                                      s => s.Grouping,
                                      s => s.IsAnalyzed,
                                      s => s.LastAnalyzedUtc,
                                      s => s.MainKey,
                                      s => s.MainKeyConfidence,
                                      s => s.OverallEnergy,
                                      s => s.OverallVolume,
                                      s => s.SecondKey,
                                      s => s.SecondKeyConfidence,
                                      s => s.SongName,
                                      s => s.StandardPitch,
                                      s => s.Tempo,
                                      s => s.Year,
                                      s => s.Comment
                                  };

            var query = _backgroundQueryManager.BeginQuery<Song>(searchModifiers, songProjections);
            _queryResult = query;

            query.Completed.ObserveOnDispatcher().Subscribe(_ =>
            {
                if (query.IsCancellationRequested)
                {
                    return;
                }

                // Casts assume the database returns non-null values for the non-nullable columns.
                // Only energy, tempo and year are read as nullable.
                var results = query.Results.Select(p => new Song
                {
                    ID = (Guid)p[0],
                    ArtistName = (string)p[1],
                    Album = (string)p[2],
                    ClippedPeaksCount = (int)p[3],
                    DateAdded = (DateTime)p[4],
                    File = (string)p[5],
                    EnergySegmentsCount = (int)p[6],
                    Genre = (string)p[7],
                    Grouping = (string)p[8],
                    IsAnalyzed = (bool)p[9],
                    LastAnalyzedUtc = (DateTime)p[10],
                    MainKey = (CamelotKey)p[11],
                    MainKeyConfidence = (double)p[12],
                    OverallEnergy = (int?)p[13],
                    OverallVolume = (double)p[14],
                    SecondKey = (CamelotKey)p[15],
                    SecondKeyConfidence = (double)p[16],
                    SongName = (string)p[17],
                    StandardPitch = (double)p[18],
                    Tempo = (double?)p[19],
                    Year = (int?)p[20],
                    Comment = (string)p[21]
                }).ToList();

                var resultsBulk = new BulkUpdateObservableCollection<Song>();
                resultsBulk.AddRange(results);

                HandleQueryCompleted(resultsBulk, query);
            });
        }

        public Tuple<int, int> BusyProgress
        {
            get
            {
                lock (_busyProgressLock)
                {
                    return _busyProgress;
                }
            }
            set
            {
                lock (_busyProgressLock)
                {
                    _busyProgress = value ?? new Tuple<int, int>(0, 0);
                }

                RaisePropertyChanged(nameof(BusyProgress));
            }
        }

        public bool PauseTagReading
        {
            get => _pauseTagReading;
            set
            {
                _pauseTagReading = value;

                if (!_pauseTagReading)
                {
                    _unpauseTagReadingEvent.Set();
                }
            }
        }

        private IEnumerable<EditableTrackTagsModel> GetTrackModels(BulkUpdateObservableCollection<Song> results, BackgroundQueryResult<object[]> query)
        {
            Dictionary<string, EditableTrackTagsModel> editableTrackLookup = new Dictionary<string, EditableTrackTagsModel>();
            lock (_editableTrackLookupLock)
            {
                editableTrackLookup = _editableTrackLookup.ToDictionary(entry => entry.Key, entry => entry.Value);
            }

            var songs = results.Where(x => x != null).Distinct();
            // Repeats the 24-hour cutoff in memory, as the query's cutoff was computed when the
            // query was built and time has passed since.
            if (_filter.CollectionType == CollectionType.RecentlyAdded)
            {
                songs = songs.Where(x => x.DateAdded >= DateTime.Now.AddHours(-CollectionManager.TimeInHoursThatSongConsideredIsRecentlyAdded));
            }

            // Only files without an existing model count toward progress, because reused models
            // need no tag read. Example: 100 songs with 30 already cached give a total of 70.
            int total = songs.Count(
                    s => !editableTrackLookup.ContainsKey(s.File));
            int current = 0;

            // Progress is shown 1-based as (item being read, total). After the loop it is pinned
            // to (total, total).
            BusyProgress = new Tuple<int, int>(current + 1, total);

            var songModels = new List<EditableTrackTagsModel>();
            foreach (var song in songs)
            {
                // Cooperative pause for the background reader. WaitOne blocks until the setter
                // signals the event. Reset re-arms it, and the loop re-checks the flag in case
                // reading was paused again right away.
                while (PauseTagReading)
                {
                    _unpauseTagReadingEvent.WaitOne();
                    _unpauseTagReadingEvent.Reset();
                }

                if (editableTrackLookup.ContainsKey(song.File))
                {
                    songModels.Add(editableTrackLookup[song.File]);
                    continue;
                }
                // Builds the model, then checks whether a retag message for this file arrived
                // during construction. If it did, the freshly read tags may already be stale, so
                // the loop discards them and reads the file again.
                while (true)
                {
                    lock (_editableTrackLookupLock)
                    {
                        _retaggedSongs.Remove(song.File);
                    }

                    var editableTrack = new EditableTrackTagsModel(
                        _supportedFileService,
                        _tagManipulatorFactory,
                        _pictureCacheService,
                        song);

                    lock (_editableTrackLookupLock)
                    {
                        if (_retaggedSongs.Contains(song.File))
                        {
                            // A continue inside the lock still leaves the lock before the while
                            // loop repeats. The stale model is not added to songModels.
                            continue;
                        }

                        // Another search may have inserted this file while tags were being read.
                        // The existing entry wins, so one file keeps one model and its pending
                        // edits, and that model is the one added to songModels.
                        if (_editableTrackLookup.ContainsKey(song.File))
                        {
                            editableTrack = _editableTrackLookup[song.File];
                        }
                        else
                        {
                            _editableTrackLookup.Add(song.File, editableTrack);
                        }

                        songModels.Add(editableTrack);
                        break;
                    }
                }

                current++;

                // Taken together with the cancellation check, so a cancel cannot be followed by a
                // stale progress update. The setter takes the same lock again, which works because
                // C# monitors are re-entrant.
                lock (_busyProgressLock)
                {
                    if (query.IsCancellationRequested)
                    {
                        BusyProgress = null;
                        return new List<EditableTrackTagsModel>();
                    }

                    if (current < total)
                    {
                        BusyProgress = new Tuple<int, int>(current + 1, total);
                    }
                }
            }

            lock (_busyProgressLock)
            {
                if (query.IsCancellationRequested)
                {
                    BusyProgress = null;
                    return new List<EditableTrackTagsModel>();
                }

                BusyProgress = new Tuple<int, int>(total, total);
            }

            return songModels.Where(s => s != null);
        }

        /// <summary>
        /// Coalesces overlapping query results. Only one background loop runs at a time
        /// (_isUpdating). Results arriving meanwhile overwrite the pending slot, and the loop keeps
        /// going until the slot is empty, so only the newest result is kept. A completion that
        /// loses the race returns early and leaves the final UI update to the running loop.
        /// </summary>
        private async void HandleQueryCompleted(BulkUpdateObservableCollection<Song> results, BackgroundQueryResult<object[]> query)
        {
            lock (_pendingQueryResultLock)
            {
                _pendingQueryResult = results;
                _pendingQuery = query;

                if (_isUpdating)
                {
                    return;
                }

                _isUpdating = true;
            }

            var editableTrackModels = await System.Threading.Tasks.Task.Run(() =>
            {
                IEnumerable<EditableTrackTagsModel> trackModels = null;
                while (true)
                {
                    BulkUpdateObservableCollection<Song> pendingResults;
                    lock (_pendingQueryResultLock)
                    {
                        pendingResults = _pendingQueryResult;
                        if (_pendingQuery != null)
                        {
                            // Tracks the query that owns the pending results, so cancellation
                            // checks and the final update apply to the newest search.
                            query = _pendingQuery;
                        }

                        _pendingQueryResult = null;
                        _pendingQuery = null;

                        // Clearing _isUpdating in the same lock that fills the slot ensures a
                        // result arriving now either gets picked up by this loop or starts a new
                        // one.
                        if (pendingResults is null)
                        {
                            _isUpdating = false;
                            break;
                        }
                    }

                    trackModels = GetTrackModels(pendingResults, query);
                }

                return trackModels;
            });

            // A cancelled query (filters changed) must not replace Tracks. The newer query's
            // completion will fill it.
            if (query.IsCancellationRequested)
            {
                return;
            }

            lock (_tracksLock)
            {
                _queriedItems = editableTrackModels.ToList();
                // _queriedItems keeps the full query result, so search-text changes can re-filter
                // locally without a new database query.
                Tracks.ClearAndAddRange(editableTrackModels.Where(SearchTextPredicate));
            }

            // Always make sure Is Searching get disabled when the query is done.
            if (!query.IsCancellationRequested)
            {
                IsSearching = false;
            }

            ShowBusy = false;

            _messenger.Publish(new TagEditorResultsUpdatedMessage());
        }

        public void UpdateSearchText(string searchText)
        {
            // Search text only re-filters the loaded results and never starts a database query.
            _filter.SearchText = searchText;

            lock (_tracksLock)
            {
                if (_queriedItems != null)
                {
                    Tracks.ClearAndAddRange(_queriedItems.Where(SearchTextPredicate));
                }
            }
        }

        /// <summary>
        /// A track matches on database fields, or on its file tags once they are loaded. So
        /// tag-only matches can appear after tags finish reading.
        /// </summary>
        private bool SearchTextPredicate(EditableTrackTagsModel track)
        {
            return _filter.SearchText.IsNullOrWhiteSpace() ||
                SearchTextPredicate(track.SongInfo) ||
                (track.TagsLoaded && track.DoFieldsContain(_filter.SearchText));
        }

        private bool SearchTextPredicate(Song song)
        {
            if (_filter.SearchText.IsNullOrWhiteSpace())
            {
                return true;
            }

            return
                song.File.Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.ArtistName.Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.Album.Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.SongName.Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.Genre.Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.Grouping.Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.Year.ToString().Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.MainKey.ToString(KeyFormat.Alpha, useShortForm: true).Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.OverallEnergy.ToString().Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.Tempo.ToString().Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase)
                || song.Comment.Contains(_filter.SearchText, StringComparison.CurrentCultureIgnoreCase);
        }

        private IEnumerable<Action<IQueryOver<Song, Song>>> GetSearchModifiers()
        {
            // Recently Added takes precedence over a collection id. Energy filtering combines with
            // either.
            if (_filter.CollectionType == CollectionType.RecentlyAdded)
            {
                yield return q => q.Where(x => x.DateAdded >= DateTime.Now.AddHours(-CollectionManager.TimeInHoursThatSongConsideredIsRecentlyAdded));
            }
            else if (_filter.CollectionId.HasValue)
            {
                yield return q => q.JoinQueryOver<SongCollectionMembership>(s => s.CollectionMemberships)
                    .Where(c => c.Collection.Id == _filter.CollectionId.Value);
            }

            if (_filter.EnergyLevels?.Any() ?? false)
            {
                // Songs with no energy value are excluded whenever any energy level is selected.
                yield return q => q.Where(x => x.OverallEnergy.HasValue && _filter.EnergyLevels.Contains(x.OverallEnergy.Value));
            }
        }

        #endregion

        #region Track Loading

        public void LoadTracksInView(DataGridViewEventArgs<EditableTrackTagsModel> dataGridViewArgs)
        {
            lock (_loadRangeLock)
            {
                // The visible grid window is widened by ViewBuffer rows on each side through the
                // buffered range service, so rows just off-screen are included.
                LoadRange = _bufferedRangeService.GetLoadRange(dataGridViewArgs.Position, dataGridViewArgs.Size, dataGridViewArgs.SortedItems.Count());
            }

            var songs = dataGridViewArgs.SortedItems
                .Skip(LoadRange.Start)
                .Take(LoadRange.Size);
        }


        #endregion

        #region Internal Classes

        private class TrackWithNewName
        {
            public string NewFileName { get; set; }

            public EditableTrackTagsModel Track { get; set; }

            public string Directory { get; set; }
        }

        #endregion
    }
}
