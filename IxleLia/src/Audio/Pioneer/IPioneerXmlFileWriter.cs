/*
 * Applies changes to the XML collection file by song path, either as single song attributes or as
 * whole cue point sets. PendingActionCount, announced through PendingActionCountChanged, and
 * IsUpdating expose outstanding work. UpdateNow requests a write and Shutdown ends the writer.
 */
namespace IxleLia.Audio.Pioneer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using IxleLia.Data;
    using IxleLia.Services;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Writes a Pioneer "Rekordbox.xml" collection file
    /// </summary>
    public interface IPioneerXmlFileWriter
    {
        void SetSongAttribute(string songPath, string attributeName, string attributeValue);

        void SetCuePoints(string songPath, IList<SongEnergySegment> energySegments, bool overwriteExistingCuePoints, bool deleteExistingCuePoints, bool hotCues, bool memoryCues);

        void Shutdown();

        void UpdateNow();

        int PendingActionCount { get; }

        bool IsUpdating { get; }

        event EventHandler<EventArgs> PendingActionCountChanged;

    }

    internal class PioneerXmlFileCache
    {
        private XDocument _document;
        private IPioneerXDocReader _reader;
        private Dictionary<string, XElement> _trackDictionary;
        private Tuple<string, XElement> _lastTrack;
        private SortedSet<int> _processedTracks;
        private XElement _processedPlaylistNode;

        public static readonly string ProcessedPlaylistName = "LANRAVAN Cue Points";

        public PioneerXmlFileCache(XDocument document, IPioneerXDocReader reader)
        {
            _document = document;
            _reader = reader;
        }

        public void CacheAll()
        {
            _trackDictionary = _reader.GetSongElements(_document);
            _processedPlaylistNode = _reader.GetPlaylist(_document, ProcessedPlaylistName, true);
            if (_processedPlaylistNode != null)
            {
                // The set exists only when the playlist node was found. Without it, processed
                // tracks go down the per-call playlist path.
                _processedTracks = new SortedSet<int>();
                foreach (var node in _processedPlaylistNode.Descendants("TRACK"))
                {
                    var id = node.Attribute("Key")?.Value;
                    if (id != null)
                    {
                        int number = 0;
                        if (Int32.TryParse(id, out number))
                        {
                            _processedTracks.Add(number);
                        }
                    }
                }
            }
        }

        public void WriteCache()
        {
            if (_processedTracks != null && _processedPlaylistNode != null)
            {
                // The entries are rebuilt from the sorted set, so they come out in ascending order
                // without duplicates, and Entries matches the count.
                _processedPlaylistNode.Descendants("TRACK").Remove();

                foreach (var processedTrack in _processedTracks)
                {
                    var el = new XElement("TRACK");
                    el.SetAttributeValue(
                        "Key",
                        $"{processedTrack}");
                    _processedPlaylistNode.Add(el);
                }

                _processedPlaylistNode.SetAttributeValue(
                    "Entries",
                    $"{_processedTracks.Count}");
            }
        }

        public XElement GetSongElement(string songPath)
        {
            // Get the song element from a cache
            if (_lastTrack != null && _lastTrack.Item1 == songPath)
            {
                return _lastTrack.Item2;
            }
            else
            {
                if (_trackDictionary != null)
                {
                    // Dictionary retrieval mode
                    // Try to find the song element - along with the necessary leading %5C formatting stuff used by Pioneer
                    var songDirectory = PioneerLibraryService.GetSongDirectoryInPioneerFormat(songPath);
                    var songFileName = System.IO.Path.GetFileName(songPath);
                    // The dictionary key is the directory in the program's format followed by the
                    // file name.
                    songDirectory = songDirectory + songFileName;

                    // check for existance of this song
                    XElement result = null;
                    _trackDictionary.TryGetValue(songDirectory, out result);

                    // Cache it
                    if (result != null)
                    {
                        _lastTrack = new Tuple<string, XElement>(songPath, result);
                    }

                    return result;
                }
                else
                {
                    // xPath slow selector mode
                    var result = _reader.GetSongElement(_document, songPath);

                    // Cache it
                    if (result != null)
                    {
                        _lastTrack = new Tuple<string, XElement>(songPath, result);
                    }
                    return result;
                }
            }
        }

        public void AddTrackToProcessedPlaylist(XElement songElement)
        {
            AddTrackToPlaylist(songElement, ProcessedPlaylistName);
        }

        private void AddTrackToPlaylist(XElement songElement, string playlistName)
        {
            var idAttribute = songElement.Attribute("TrackID");
            if (idAttribute == null || idAttribute.Value == null)
            {
                return;
            }

            int songId = 0;
            if (!Int32.TryParse(idAttribute.Value, out songId))
            {
                return;
            }

            // The processed playlist is collected in memory and only written out by WriteCache.
            // Other playlists are edited directly.
            if (playlistName == ProcessedPlaylistName && _processedPlaylistNode != null && _processedTracks != null)
            {
                _processedTracks.Add(songId);
            }
            else
            {
                var playlist = _reader.GetPlaylist(_document, playlistName, true);
                if (playlist == null)
                {
                    return;
                }
                
                var keyAsString = $"{songId}";

                var existingEntry = playlist.Elements("TRACK").FirstOrDefault(
                    entry =>
                    {
                        var keyAttribute = entry.Attribute("Key");
                        if (keyAttribute?.Value == null)
                        {
                            return false;
                        }

                        return keyAttribute.Value == keyAsString;
                    });
                // A track that is already in the playlist is not added twice and the count is left
                // unchanged.
                if (existingEntry != null)
                {
                    return;
                }

                int count = 0;
                var countAttribute = playlist.Attribute("Entries");
                if (countAttribute?.Value != null)
                {
                    // If Entries is missing or cannot be parsed, counting starts from 0.
                    Int32.TryParse(countAttribute.Value, out count);
                }

                var newEntry = new XElement("TRACK");
                newEntry.SetAttributeValue("Key", keyAsString);
                playlist.Add(newEntry);
                // The count attribute is not strictly required, but it's better to update to be sure
                playlist.SetAttributeValue("Entries", $"{count + 1}");
            }
        }

        public bool HasProcessedTrackId(int id)
        {
            if (_processedTracks == null)
            {
                return false;
            }
            else
            {
                return _processedTracks.Contains(id);
            }
        }

        public XDocument Document { get { return _document; } }
    }

    internal class PioneerXmlFileWriter : IPioneerXmlFileWriter, IService
    {
        /// <summary>
        /// readers can take a while to refresh, so wait a bit before trying to read
        /// </summary>
        private int _saveIntervalMilliseconds = 2000;
        private List<Action<XDocument>> _updateXDocQueue = new List<Action<XDocument>>();
        private PioneerXmlFileCache _cache;
        private readonly Object _updateXDocLock = new object();
        private readonly IPioneerCollectionXmlFileReader _xmlFileReader;
        private readonly IPioneerCuePointElementBuilder _cuePointElementBuilder;
        private readonly IPioneerBeatGridService _beatGridService;
        private readonly IPioneerXDocReader _xDocReader;
        private TempFilesForUpdating _tempFiles;
        private System.Timers.Timer _saveThrottleTimer;
        private bool _shuttingDown;
        private int _pendingActionCount;
        private bool _isUpdating;
        private object _isSavingLock = new object();
        private bool _updateNowPending;
        private object _lastAddTimeLock = new object();
        private DateTime _lastAddTime = DateTime.Now;
        private bool _isSaving;

        public event EventHandler<EventArgs> PendingActionCountChanged;

        public PioneerXmlFileWriter(IPioneerCollectionXmlFileReader xmlFileReader, IPioneerCuePointElementBuilder cuePointBuilder, IPioneerBeatGridService beatGridService, IPioneerXDocReader xDocReader)
        {
            _xmlFileReader = xmlFileReader;
            _cuePointElementBuilder = cuePointBuilder;
            _beatGridService = beatGridService;
            _xDocReader = xDocReader;

            _saveThrottleTimer = new System.Timers.Timer(_saveIntervalMilliseconds);
            _saveThrottleTimer.Elapsed += SaveThrottleTimer_Elapsed;
        }

        private void EnsureSaveTimerStarted()
        {
            if (!_saveThrottleTimer.Enabled)
            {
                _saveThrottleTimer.Start();
            }
        }

        public void UpdateNow()
        {
            lock (_isSavingLock)
            {
                // A repeated request is dropped while one is still pending, because one pending
                // save covers all edits queued so far.
                if (_updateNowPending)
                {
                    return;
                }
                else
                {
                    _updateNowPending = true;
                }

                // If a save is already running, the flag set above is enough: the running save
                // loop sees it and saves again. Starting a new task here would return at once
                // anyway.
                if (_isSaving)
                {
                    return;
                }
            }

            // Begin the save sequence
            System.Threading.Tasks.Task.Factory.StartNew(() => { SaveThrottleTimer_Elapsed(this, null); });
        }

        /// <summary>
        /// Performs save sequence, eventually blocking until the operation completes
        /// or other conditions are met as decided in SaveInternal
        /// </summary>
        private void SaveThrottleTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Guard against re-entrancy from the timer and immediate save calls
            lock (_isSavingLock)
            {
                if (_isSaving)
                {
                    return;
                }
                else
                {
                    _isSaving = true;
                }
            }

            try
            {
                SaveInternal();

                // UpdateNow calls that arrive while a save is running only set the pending flag.
                // This loop runs them here, so that only one save sequence is active at a time.
                while (_updateNowPending)
                {
                    // Another save was requested, don't stop until there are
                    // no pending ones
                    lock (_isSavingLock)
                    {
                        // The flag is checked again under the lock because SaveInternal clears it
                        // inside its own lock. This closes the gap between the unlocked loop test
                        // and the next pass.
                        if (!_updateNowPending)
                        {
                            _isSaving = false;
                            return;
                        }
                    }

                    SaveInternal();
                }
            }
            finally
            {
                lock (_isSavingLock)
                {
                    _isSaving = false;
                }
            }
        }

        public void Shutdown()
        {
            _shuttingDown = true;

            // In case there's a pending save, cancel it
            lock (_updateXDocLock)
            {
            }
        }

        private void SaveInternal()
        {
            // If there are no update actions in the queue, return
            var updateQueueClone = new List<Action<XDocument>>();
            lock (_updateXDocQueue)
            {
                double delayMilliseconds = 0;

                var isSaveUpdateNow = false;
                lock (_isSavingLock)
                {
                    // The flag is read and cleared together under the lock, so each request is
                    // used by exactly one pass.
                    isSaveUpdateNow = _updateNowPending;
                    _updateNowPending = false;
                }

                lock (_lastAddTimeLock)
                {
                    delayMilliseconds = (DateTime.Now - _lastAddTime).TotalMilliseconds;
                }

                // Skip saving if a new save request was just added
                if (delayMilliseconds < _saveIntervalMilliseconds && !isSaveUpdateNow)
                {
                    return;
                }

                updateQueueClone.AddRange(_updateXDocQueue);
                _updateXDocQueue.Clear();
            }

            if (!updateQueueClone.Any())
            {
                return;
            }

            // Due to the async nature of this function, pending action count needs to be combined with other pending action
            // count changes.
            bool success = false;
            int pendingCountChange = 0;
            try
            {
                success = SaveInternal(updateQueueClone, out pendingCountChange);
            }
            catch (Exception)
            {
                // After a failure the timer is reset so that a later tick tries again.
                IxleLia.Framework.Extensions.TimerExtensions.Reset(_saveThrottleTimer);
            }

            // If inserting actions fail then reinsert them in the pending action queue
            if (!success)
            {
                lock (_updateXDocQueue)
                {
                    // Failed actions go back to the front of the queue so they run before newer
                    // ones on the next save. pendingCountChange is zero or negative, so
                    // subtracting it adds back any count that was already taken off.
                    _updateXDocQueue.InsertRange(0, updateQueueClone);
                    _pendingActionCount -= pendingCountChange;
                }

                PendingActionCountChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// returns true if successful in writing changes - that is to say the queue needs to be cleared
        /// </summary>
        private bool SaveInternal(List<Action<XDocument>> updateQueueClone, out int pendingCountChange)
        {
            pendingCountChange = 0;
            // The cache belongs to a single save pass. The queued actions read _cache, so they may
            // only run between its creation here and its clearing in finally.
            _cache = null;

            // Synchronous lock, in case something else is updating the file
            lock (_updateXDocLock)
            {
                // Once Shutdown is set, nothing more is written. Returning false makes the caller
                // put the batch back in the queue.
                if (_shuttingDown)
                {
                    return false;
                }

                var stopWatch = System.Diagnostics.Stopwatch.StartNew();
                try
                {
                    _isUpdating = true;

                    var start = stopWatch.ElapsedMilliseconds;

                    // Then open the master file and write to it
                    var xDoc = GetXDoc();
                    if (xDoc is null)
                    {
                        return false;
                    }

                    var load = stopWatch.ElapsedMilliseconds;

                    _cache = new PioneerXmlFileCache(xDoc, _xDocReader);
                    _cache.CacheAll();

                    var cache = stopWatch.ElapsedMilliseconds;

                    // Attempt to perform pending updates. If it fails, stop here without committing file
                    bool success = TryRunPendingUpdates(xDoc, updateQueueClone, out pendingCountChange);
                    // The processed playlist is written back even if the updates fail. In that
                    // case the document is not saved, so the change is simply discarded.
                    _cache.WriteCache();

                    var update = stopWatch.ElapsedMilliseconds;

                    if (!success)
                    {
                        return false;
                    }

                    // Try to commit file but do not throw malformed xml exceptions perpetually, the user will eventually
                    // need to manually delete the master file
                    var tempXDocPath = _tempFiles.TempFilePath;
                    var settings = new XmlWriterSettings();
                    settings.Encoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
                    settings.Indent = true; //pretty printed output

                    // Since we're inserting some data in edited files, we must make the padding the same
                    settings.IndentChars = @"";

                    // Newlines inside attribute values are written as character entities, so they
                    // survive a reload instead of being turned into spaces.
                    settings.NewLineHandling = NewLineHandling.Entitize;
                    settings.NewLineChars = "\n";

                    settings.NewLineOnAttributes = false;
                    using (var writer = System.Xml.XmlWriter.Create(tempXDocPath, settings))
                    {
                        xDoc.Save(writer);
                    }

                    var serialization = stopWatch.ElapsedMilliseconds;

                    // The backup and the original get the same serialized bytes. The temp file is
                    // deleted only after both copies succeed, and a failed delete is ignored.
                    System.IO.File.Copy(
                        _tempFiles.TempFilePath,
                        _tempFiles.BackupFilePath,
                        overwrite: true); // Kind of a pain but since we have to decode pioneer's encoding hack it's useful to keep the directory stuff synchronized

                    var backup = stopWatch.ElapsedMilliseconds;

                    System.IO.File.Copy(
                        _tempFiles.TempFilePath,
                        _tempFiles.OriginalFilePath,
                        overwrite: true); // Kind of a pain but since we have to decode pioneer's encoding hack it's useful to keep the directory stuff synchronized

                    var overwrite = stopWatch.ElapsedMilliseconds;

                    // The busy flag is cleared before the event is raised, so listeners see the
                    // final count without the busy marker.
                    _isUpdating = false;

                    PendingActionCountChanged?.Invoke(this, EventArgs.Empty);

                    try
                    {
                        System.IO.File.Delete(_tempFiles.TempFilePath);
                    }
                    catch (Exception)
                    {
                        // Nothing to do here, but try
                    }

                    var deleteTemp = stopWatch.ElapsedMilliseconds;
                    stopWatch.Stop();
                    // Splitting reads _cache.Document, so it must run before finally clears
                    // _cache.
                    try
                    {
                        SplitDatabase();
                    }
                    catch (Exception ex)
                    {
                        Tracing.TraceHandledError(ex);
                    }
                    return true;
                }
                finally
                {
                    _cache = null;
                    _isUpdating = false;

                    PendingActionCountChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the path of a split cue xml file next to the collection file
        /// </summary>
        private string GetPathForSplitXml(string collectionFilePath, int splitIndex)
        {
            return System.IO.Path.Combine(
                System.IO.Path.GetDirectoryName(collectionFilePath),
                string.Format("rekordbox_mikcues_{0:000}.xml", splitIndex+1));
        }

        private void SaveSingleSplitXmlFile(IEnumerable<XElement> tracks, string path)
        {
            var playlistName = PioneerXmlFileCache.ProcessedPlaylistName;

            XDocument processedCuesDoc = new XDocument();
            var djPlaylists = new XElement("DJ_PLAYLISTS");
            djPlaylists.SetAttributeValue("Version", "1.0.0");
            djPlaylists.SetAttributeValue("CreatedByApp", "IxleLia 10");
            djPlaylists.SetAttributeValue("CreatedByVersion", ApplicationHelpers.GetApplicationVersion().ToString());
            djPlaylists.SetAttributeValue("CreationPlatform", "Windows");
            // Removes the colon from the offset, for example 2024-01-02 03:04:05+01:00 becomes
            // 2024-01-02 03:04:05+0100. This expects the offset to start at index 19.
            djPlaylists.SetAttributeValue("ModificationDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:sszzz").Remove(22, 1));

            var collection = new XElement("COLLECTION");
            djPlaylists.Add(collection);
            // tracks is enumerated several times, so the caller's Skip and Take query is evaluated
            // again each time.
            collection.SetAttributeValue("Entries", $"{tracks.Count()}");

            foreach (var track in tracks)
            {
                var songElement = new XElement("TRACK");
                var temporaryCuePoints = track.Elements("POSITION_MARK");

                var location = track.Attribute("Location")?.Value;
                var totalTimeString = track.Attribute("TotalTime")?.Value;

                if (track.Attribute("TrackID") != null)
                {
                    songElement.SetAttributeValue("TrackID", track.Attribute("TrackID").Value);
                }

                if (track.Attribute("Location") != null)
                {
                    songElement.SetAttributeValue("Location", track.Attribute("Location").Value);
                }

                if (track.Attribute("TotalTime") != null)
                {
                    songElement.SetAttributeValue("TotalTime", track.Attribute("TotalTime").Value);
                }

                // Copy cue points
                var cuePoints = track.Elements("POSITION_MARK");
                if (cuePoints != null)
                {
                    foreach (var cuePoint in cuePoints)
                    {
                        songElement.Add(new XElement(cuePoint));
                    }
                }

                collection.Add(songElement);
            }

            // Build playlist node
            var playlistsNode = new XElement("PLAYLISTS");

            var rootNode = new XElement("NODE");
            var playlistNode = new XElement("NODE");
            rootNode.SetAttributeValue("Type", "0");
            rootNode.SetAttributeValue("Name", "ROOT");
            rootNode.SetAttributeValue("Count", "1");
            playlistNode.SetAttributeValue("Type", "1");
            playlistNode.SetAttributeValue("Name", playlistName);
            playlistNode.SetAttributeValue("KeyType", "0");
            playlistNode.SetAttributeValue("Entries", $"{tracks.Count()}");

            foreach (var track in tracks)
            {
                var el = new XElement("TRACK");
                if (track.Attribute("TrackID") != null)
                {
                    el.SetAttributeValue(
                        "Key",
                        $"{track.Attribute("TrackID").Value}");
                }
                playlistNode.Add(el);
            }

            rootNode.Add(playlistNode);
            playlistsNode.Add(rootNode);

            djPlaylists.Add(playlistsNode);
            processedCuesDoc.Add(djPlaylists);

            var settings = new XmlWriterSettings();
            settings.Encoding = new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
            settings.Indent = true; //pretty printed output

            // Since we're inserting some data in edited files, we must make the padding the same
            settings.IndentChars = @"";

            settings.NewLineHandling = NewLineHandling.Entitize;
            settings.NewLineChars = "\n";

            settings.NewLineOnAttributes = false;
            using (var writer = System.Xml.XmlWriter.Create(path, settings))
            {
                processedCuesDoc.Save(writer);
            }
        }

        private void SplitDatabase()
        {
            int maxSongsPerXml = 5000;
            string collectionFilePath;
            // Get filepath
            if (!_xmlFileReader.TryGetXmlFilePath(out collectionFilePath))
            {
                return;
            }

            // Find all the current cue split files and delete them
            const int MAX_FILES_TO_SPLIT = 100;
            // Up to 100 old split files are deleted before new ones are written, so no leftover
            // file survives when the track count shrinks. A missing file or a delete that throws
            // is ignored.
            for (int splitIndex = 0; splitIndex < MAX_FILES_TO_SPLIT; splitIndex++)
            {
                var currentSplitFilePath = GetPathForSplitXml(collectionFilePath, splitIndex);
                try
                {
                    System.IO.File.Delete(currentSplitFilePath);
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }

            // Get song count to see how many we will split into
            var splitFileIndex = 0;
            var splitFilePath = GetPathForSplitXml(collectionFilePath, 0);

            var djPlaylists = _cache.Document.Elements("DJ_PLAYLISTS").FirstOrDefault();
            if (djPlaylists == null)
            {
                return;
            }

            // Split files are only written when the collection has a PRODUCT element.
            if (djPlaylists.Elements("PRODUCT").FirstOrDefault() == null)
            {
                return;
            }

            var collection = djPlaylists.Elements("COLLECTION").FirstOrDefault();
            if (collection == null)
            {
                return;
            }

            var songElements = collection.Elements("TRACK");
            var totalSongCount = songElements.Count();
            var tracksToSave = new List<XElement>();

            foreach (var songElement in songElements)
            {
                if (songElement.Attribute("TrackID") != null)
                {
                    var idString = songElement.Attribute("TrackID")?.Value;
                    if (idString != null)
                    {
                        int trackId = 0;
                        if (Int32.TryParse(idString, out trackId))
                        {
                            if (_cache.HasProcessedTrackId(trackId))
                            {
                                var cuePoints = songElement.Elements("POSITION_MARK");
                                if (cuePoints != null && cuePoints.Count() != 0)
                                {
                                    // Only processed tracks that have a TrackID, at least one cue,
                                    // Location and TotalTime are exported. These are the
                                    // attributes the split file copies.
                                    if (songElement.Attribute("Location") != null && songElement.Attribute("TotalTime") != null)
                                    {
                                        tracksToSave.Add(songElement);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var cueCount = tracksToSave.Count();
            // Rounds up without floating point: 4999 + cueCount, divided by 5000. For example 0
            // cues gives 0 files, 1 to 5000 gives 1, and 5001 gives 2.
            var splitCount = (maxSongsPerXml - 1 + cueCount) / maxSongsPerXml;
            if (splitCount < 1)
            {
                return;
            }
            else if (splitCount > MAX_FILES_TO_SPLIT)
            {
                // When capped at 100 files, each file takes more than 5000 tracks so that every
                // selected track is still written.
                splitCount = MAX_FILES_TO_SPLIT;
            }

            for (int splitIndex = 0; splitIndex < splitCount; splitIndex++)
            {
                // Spread remainder of split across all producing approximately equally sized files
                var startIndex = cueCount * splitIndex / splitCount;
                var takeAmount = cueCount * (splitIndex + 1) / splitCount - startIndex;

                var currentSplitFilePath = GetPathForSplitXml(collectionFilePath, splitIndex);

                SaveSingleSplitXmlFile(tracksToSave.Skip(startIndex).Take(takeAmount), currentSplitFilePath);
            }
        }

        private bool TryRunPendingUpdates(XDocument xDoc, List<Action<XDocument>> updateQueue, out int pendingCountChange)
        {
            pendingCountChange = 0;
            int updateCount = 0;
            foreach (var updateFunc in updateQueue)
            {
                try
                {
                    // Stopping partway returns false so the whole batch is retried. The count is
                    // not reduced for actions that already ran.
                    if (_shuttingDown)
                    {
                        return false;
                    }

                    updateFunc(xDoc);
                    updateCount++;

                    PendingActionCountChanged?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    // A single failing action is logged and skipped. It is not retried, and the
                    // rest of the batch still runs and commits.
                    Tracing.TraceHandledError(e);
                    updateCount++;
                }
            }

            // Remove actions from the queue
            lock (_updateXDocQueue)
            {
                // This counts every action that left the queue, including failed ones, so they
                // are taken off the pending count too.
                _pendingActionCount -= updateCount;
                pendingCountChange -= updateCount;
            }

            return true;
        }

        private void AddToUpdateQueue(Action<XDocument> updateXDocAction)
        {
            lock (_updateXDocQueue)
            {
                // The add time is updated under the queue lock, so a save pass cannot take the
                // queue between this timestamp and the add.
                lock (_lastAddTimeLock)
                {
                    _lastAddTime = DateTime.Now;
                }

                _updateXDocQueue.Add(updateXDocAction);
                _pendingActionCount++;
            }

            PendingActionCountChanged?.Invoke(this, EventArgs.Empty);
        }

        public int PendingActionCount
        {
            get
            {
                int pending = _pendingActionCount;
                // When the queue is empty but a write is in progress, this reports 1 so that
                // observers still see work pending.
                if (pending == 0 && _isUpdating)
                {
                    pending = 1;
                }

                return pending;
            }
        }

        public bool IsUpdating
        {
            get
            {
                return _isUpdating;
            }
        }

        public void SetSongAttribute(string songFileName, string attributeName, string attributeValue)
        {
            AddToUpdateQueue((XDocument xDoc) => { SetSongAttributeInternal(xDoc, songFileName, attributeName, attributeValue); });
            EnsureSaveTimerStarted();
        }

        private void SetSongAttributeInternal(XDocument xDoc, string songFileName, string attributeName, string attributeValue)
        {
            if (xDoc == null || songFileName == null || string.IsNullOrWhiteSpace(attributeName))
            {
                throw new ArgumentNullException("xDoc and song and attributeName must be set");
            }

            XElement songElement = _cache.GetSongElement(songFileName);
            if (songElement == null)
            {
                return;
            }

            songElement.SetAttributeValue(attributeName, attributeValue);

            _cache.AddTrackToProcessedPlaylist(songElement);
        }

        public void SetCuePoints(string songPath, IList<SongEnergySegment> energySegments, bool overwriteExistingCuePoints,
            bool deleteExistingCuePoints, bool hotCues, bool memoryCues)
        {
            AddToUpdateQueue((XDocument xDoc) =>
            {
                SetCuePointsInternal(xDoc, songPath, energySegments, overwriteExistingCuePoints, deleteExistingCuePoints, hotCues, memoryCues);
            });
            EnsureSaveTimerStarted();
        }

        private void SetCuePointsInternal(XDocument xDoc, string songPath, IList<SongEnergySegment> energySegments,
            bool overwriteExistingCuePoints, bool deleteExistingCuePoints, bool hotCues, bool memoryCues)
        {
            if (xDoc == null || songPath == null || energySegments == null)
            {
                throw new ArgumentNullException("xDoc, song and energySegments must be set");
            }

            XElement songElement = _cache.GetSongElement(songPath);
            if (songElement == null)
            {
                return;
            }

            if (deleteExistingCuePoints)
            {
                // Delete the selected cue point types
                bool containsCuePoints = ContainsCuePoints(songElement, hotCues, memoryCues);
                if (containsCuePoints)
                {
                    RemoveAllCuePoints(songElement, false, hotCues, memoryCues);
                }

                // Deleting takes the place of adding, and a delete-only request does not mark the
                // track as processed.
                return;
            }

            if (ContainsCuePoints(songElement, hotCues, memoryCues))
            {
                // Existing cues of the selected types are kept unless overwriting is allowed.
                if (!overwriteExistingCuePoints)
                {
                    return;
                }

                RemoveAllCuePoints(songElement, false, hotCues, memoryCues);
            }

            // Adjust cue points to start at start of beat grid
            energySegments = _beatGridService.AdjustCuePointsToBeatGrid(songElement, energySegments);
            AddCuePoints(songElement, energySegments, hotCues, memoryCues);

            _cache.AddTrackToProcessedPlaylist(songElement);
        }

        private bool ContainsCuePoints(XElement songElement, bool hotCues, bool memoryCues)
        {
            return songElement.Elements("POSITION_MARK").Where(e => MatchesCueTypes(e, hotCues, memoryCues)).Count() > 0;
        }

        private bool IsHotCue(XElement e)
        {
            // Num -1 marks a memory cue. A mark without a Num attribute throws here.
            return e.Attribute("Num").Value != "-1";
        }

        private bool MatchesCueTypes(XElement e, bool hotCue, bool memoryCue)
        {
            var isHotCue = IsHotCue(e);
            return (isHotCue && hotCue) || (!isHotCue && memoryCue);
        }

        private void RemoveAllCuePoints(XElement songElement, bool createDummyIfNonExists, bool hotCues, bool memoryCues)
        {
            songElement.Elements("POSITION_MARK").Where(e => MatchesCueTypes(e, hotCues, memoryCues)).Remove();
            if (createDummyIfNonExists)
            {
                // Ensures that flat file databases always have some cue information to prevent old stale entries from being preserved
                if (hotCues && !ContainsCuePoints(songElement, true, false))
                {
                    var el = new XElement("POSITION_MARK");
                    el.SetAttributeValue("Num", 0);
                    songElement.Add(el);
                }
            }
        }

        private void AddCuePoints(XElement songElement, IList<SongEnergySegment> energySegments, bool hotCues, bool memoryCues)
        {
            var cuePointElements = CreateCuePointElements(energySegments, hotCues, memoryCues);
            songElement.Add(cuePointElements);
        }

        private IEnumerable<XElement> CreateCuePointElements(IList<SongEnergySegment> energySegments, bool hotCues, bool memoryCues)
        {
            if (hotCues)
            {
                for (int i = 0; i < energySegments.Count; i++)
                {
                    // A hot cue takes its index as its number, so hot cue numbers start at 0 in
                    // segment order. Memory cues all use -1.
                    yield return _cuePointElementBuilder.Create(energySegments[i], i);
                }
            }
            if (memoryCues)
            {
                for (int i = 0; i < energySegments.Count; i++)
                {
                    yield return _cuePointElementBuilder.Create(energySegments[i], -1);
                }
            }
        }

        private XDocument GetXDoc()
        {
            if (!_xmlFileReader.TryCreateTempFilesForUpdating(out _tempFiles))
            {
                return null;
            }

            try
            {
                return XDocument.Load(_tempFiles.OriginalFilePath);
            }
            catch (Exception ex) when (ex is XmlException || ex is InvalidOperationException) // InvalidOperationException thrown if Load() is passed an empty file (XDocument defined with an XML declaration but no content)
            {
                Tracing.TraceHandledError(ex);
                return null;
            }
        }

        /// <summary>
        /// Don't let localization override any floating point conversion manipulations, our culture is "invariant"
        /// </summary>
        public static string DoubleToString(double value)
        {
            // The invariant culture always uses a dot as the decimal separator, for example 1.5
            // and never 1,5.
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
