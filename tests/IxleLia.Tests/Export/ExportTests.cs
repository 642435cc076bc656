/*
 * Tests export from start to finish. The constructor writes a minimal Traktor NML collection and a
 * minimal rekordbox XML under the fixture root, points the shared settings at them and turns both
 * exports on. Dispose puts the settings back. Export runs a test's callback against the two
 * updaters, then flushes both writers' queues and waits for them to drain. The tests reload the
 * files with the program's own readers and check cue positions, hot-cue slots, key values and the
 * backup. The Serato test round-trips marker bytes in memory and touches no file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Autofac;
using IxleLia.Audio.Pioneer;
using IxleLia.Audio.Tagging;
using IxleLia.Audio.Serato;
using IxleLia.Audio.Traktor;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Services;
using IxleLia.Tests.Library;
using Xunit;

namespace IxleLia.Tests.Export
{
    /// <summary>
    /// Cue points and key go into a Traktor collection and a rekordbox XML written here, through
    /// the updaters the tag manager calls, and are read back with the program's own readers. Both
    /// files give the song a beat grid starting at 0.1 s at 120 BPM (a beat every 0.5 s).
    /// </summary>
    [Collection("Startup")]
    public class ExportTests : LibraryFixture, IDisposable
    {
        /// <summary>
        /// Settings resolved from the shared container, so changes made here can be seen by other
        /// tests until Dispose restores them.
        /// </summary>
        private readonly ISettingsProvider _settings;
        /// <summary>
        /// Saved so Dispose can restore the export flags the constructor overrides.
        /// </summary>
        private readonly bool _exportedToTraktor;
        private readonly bool _exportedToPioneer;
        /// <summary>
        /// The song file on disk. Both library files locate their entry through this path,
        /// converted by each program's own formatter.
        /// </summary>
        private readonly string _song;
        private readonly string _traktorFile;
        private readonly string _pioneerFile;

        public ExportTests()
        {
            _song = CreateFile("Music", "Song.mp3");
            _traktorFile = Path.Combine(Root, "Traktor", "collection.nml");
            _pioneerFile = Path.Combine(Root, "rekordbox", "rekordbox.xml");
            // File.WriteAllText does not create folders, so both directories must exist first.
            Directory.CreateDirectory(Path.GetDirectoryName(_traktorFile));
            Directory.CreateDirectory(Path.GetDirectoryName(_pioneerFile));

            // The folder as the program writes it on this platform.
            File.WriteAllText(_traktorFile,
                "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\" ?><NML VERSION=\"19\"><COLLECTION ENTRIES=\"1\">" +
                "<ENTRY TITLE=\"Song\" ARTIST=\"Someone\"><LOCATION DIR=\"" + TraktorLibraryService.GetSongDirectoryInTraktorFormat(_song) + "\" FILE=\"Song.mp3\" VOLUME=\"\"></LOCATION>" +
                "<INFO KEY=\"1A\" PLAYTIME=\"240\"></INFO><TEMPO BPM=\"120.000000\"></TEMPO><MUSICAL_KEY VALUE=\"0\"></MUSICAL_KEY>" +
                "<CUE_V2 NAME=\"AutoGrid\" DISPL_ORDER=\"0\" TYPE=\"4\" START=\"100.000000\" LEN=\"0.000000\" REPEATS=\"-1\" HOTCUE=\"0\"></CUE_V2>" +
                "</ENTRY></COLLECTION><PLAYLISTS><NODE TYPE=\"FOLDER\" NAME=\"$ROOT\"><SUBNODES COUNT=\"0\"></SUBNODES></NODE></PLAYLISTS></NML>");
            // In the rekordbox track, Location is the directory in rekordbox form followed by the
            // file name. PioneerTrack finds the track through this value.
            File.WriteAllText(_pioneerFile,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><DJ_PLAYLISTS Version=\"1.0.0\"><PRODUCT Name=\"rekordbox\"/><COLLECTION Entries=\"1\">" +
                "<TRACK TrackID=\"1\" Name=\"Song\" Artist=\"Someone\" TotalTime=\"240\" Tonality=\"Cm\" Location=\"" + PioneerLibraryService.GetSongDirectoryInPioneerFormat(_song) + "Song.mp3\">" +
                "<TEMPO Inizio=\"0.100\" Bpm=\"120.00\" Metro=\"4/4\" Battito=\"1\"/></TRACK></COLLECTION>" +
                "<PLAYLISTS><NODE Type=\"0\" Name=\"ROOT\" Count=\"0\"></NODE></PLAYLISTS></DJ_PLAYLISTS>");

            _settings = Container.Resolve<ISettingsProvider>();
            _exportedToTraktor = _settings.ExportToTraktor;
            _exportedToPioneer = _settings.ExportToPioneer;
            // With exports off, the updaters would queue nothing, and the pending-count check in
            // Export would fail.
            _settings.ExportToTraktor = true;
            _settings.ExportToPioneer = true;
            // These custom locations send reads and writes to the generated files.
            _settings.TraktorCustomFileLocation = _traktorFile;
            _settings.PioneerCustomFileLocation = _pioneerFile;
        }

        /// <summary>
        /// 10.1 s falls exactly on the 0.1 s + n × 0.5 s grid. 30.26 s does not: its nearest beat
        /// is 30.1 s. This is why the Traktor and rekordbox exports show 30.1 s while Serato keeps
        /// 30.26 s.
        /// </summary>
        private static IList<SongEnergySegment> Segments()
        {
            return new List<SongEnergySegment>
            {
                new SongEnergySegment(TimeSpan.FromSeconds(10.1), TimeSpan.FromSeconds(30), 5),
                new SongEnergySegment(TimeSpan.FromSeconds(30.26), TimeSpan.FromSeconds(60), 7)
            };
        }

        /// <summary>
        /// The Traktor writer is built by hand: its dialog service (WPF) cannot load here, and it
        /// is only asked for after six failed saves.
        /// </summary>
        private void Export(Action<ITraktorUpdater, IPioneerUpdater> update)
        {
            var reader = new TraktorCollectionXmlFileReader(_settings);
            var xDocReader = new TraktorXDocReader();
            // The Traktor writer shares one TraktorXDocReader with its beat-grid service.
            var traktorWriter = new TraktorXmlFileWriter(reader, new TraktorCuePointElementBuilder(), new TraktorBeatGridService(xDocReader), xDocReader, null, _settings);
            // Built around the fixture's CollectionManager, so the song stored by the test is the
            // one the tag manager reads.
            var traktor = new TraktorLibraryService(_settings, reader, CollectionManager, Container.Resolve<ISupportedFilesService>(), traktorWriter);
            // Resolved on its own. The pending-count checks below read this instance's queue.
            var pioneerWriter = Container.Resolve<IPioneerXmlFileWriter>();
            update(traktor, Container.Resolve<IPioneerUpdater>());
            // Requiring queued work first means the zero count at the end shows a flush happened,
            // not that nothing was ever scheduled.
            Assert.True(traktorWriter.PendingActionCount > 0 && pioneerWriter.PendingActionCount > 0);

            // The writes finish on other threads, so their queues are polled below rather than
            // assumed empty once these calls return.
            traktorWriter.UpdateNow();
            pioneerWriter.UpdateNow();
            var watch = Stopwatch.StartNew();
            // Polls every 50 ms and gives up after 20 s. Any work still queued then fails the
            // final assertion with the remaining count.
            while ((traktorWriter.PendingActionCount > 0 || pioneerWriter.PendingActionCount > 0) && watch.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }

            Assert.Equal(0, traktorWriter.PendingActionCount + pioneerWriter.PendingActionCount);
        }

        private XElement TraktorEntry()
        {
            // Reloads the file from disk each time, so the checks see what the writer saved, not
            // cached state.
            return new TraktorXDocReader().GetSongElement(XDocument.Load(_traktorFile), _song);
        }

        private XElement PioneerTrack()
        {
            return new PioneerXDocReader().GetSongElement(XDocument.Load(_pioneerFile), _song);
        }

        [Fact]
        public void Cue_points_and_key_go_into_the_Traktor_collection_and_the_rekordbox_xml_on_the_beat_grid()
        {
            // The song's stored analysis; an export retags it with no new structure.
            var songId = SaveSongs(new[] { _song }).Single().Song.ID;
            // A tempo of 120 matches the 120 BPM grid in both library files.
            CollectionManager.UpdateSong(songId, s => s.Tempo = 120);
            // Wait blocks until the structure is stored, so the retag inside the callback reads
            // the energy segments.
            CollectionManager.UpdateSongStructure(songId, new SongStructure { EnergySegments = Segments() }).Wait();
            Export((traktor, pioneer) =>
            {
                var key = CamelotKey.FromCamelot("8A");
                var file = new QueuedFile(_song);
                file.RecordSong(CollectionManager.GetSong(songId));
                // The tag manager is given the hand-built Traktor service and the resolved
                // rekordbox updater. The energy segments reach both files through it.
                var tagManager = new AudioFileTagManager(_settings, null, null, traktor, pioneer, CollectionManager, null, null, Messenger);
                // Nothing else in the callback sends segments, so the cue points checked below
                // come from this call.
                new FileAnalysisTaskProvider(tagManager, null, CollectionManager, _settings, null).RewriteTags(file, true, null);
                traktor.UpdateKey(_song, key);
                pioneer.UpdateKey(_song, key);
            });

            var entry = TraktorEntry();
            // TYPE 0 entries are the exported cues; the TYPE 4 entry is the grid marker already in
            // the file.
            var cues = entry.Elements("CUE_V2").Where(c => (string)c.Attribute("TYPE") == "0").ToList();
            // START is in milliseconds: 10.1 s gives 10100, and 30.26 s is snapped to the beat at
            // 30.1 s, giving 30100.
            Assert.Equal(new[] { "10100.000000", "30100.000000" }, cues.Select(c => (string)c.Attribute("START")));
            // Hot-cue slots are handed out in time order, starting at 0.
            Assert.Equal(new[] { "0", "1" }, cues.Select(c => (string)c.Attribute("HOTCUE")));
            // The cue name carries the segment's energy level.
            Assert.Equal("Energy 7", (string)cues[1].Attribute("NAME"));
            // Exactly one grid marker remains, so the export neither removes it nor duplicates it.
            Assert.Single(entry.Elements("CUE_V2").Where(c => (string)c.Attribute("TYPE") == "4"));
            Assert.Equal("21", (string)entry.Element("MUSICAL_KEY").Attribute("VALUE"));
            Assert.NotNull(entry.Attribute("MODIFIED_DATE"));
            // The save leaves a backup next to the collection file.
            Assert.True(File.Exists(Path.Combine(Root, "Traktor", "collection_backup.nml")));

            var track = PioneerTrack();
            // Start holds seconds as text, so the values are parsed with the invariant culture and
            // rounded to three places.
            var marks = track.Elements("POSITION_MARK").ToList();
            // Hot cues and memory cues, as the settings default to both.
            Assert.Equal(new[] { 10.1, 30.1, 10.1, 30.1 }, marks.Select(m => Math.Round(double.Parse((string)m.Attribute("Start"), CultureInfo.InvariantCulture), 3)));
            // Num 0 and 1 are the hot cues, and -1 marks the memory cues that repeat the same
            // starts.
            Assert.Equal(new[] { "0", "1", "-1", "-1" }, marks.Select(m => (string)m.Attribute("Num")));
            Assert.Equal("1m", (string)track.Attribute("Tonality"));
            // The export adds the song to a playlist named by ProcessedPlaylistName. Its Key is
            // the TrackID "1" from the generated file.
            var processed = XDocument.Load(_pioneerFile).Descendants("NODE").Single(n => (string)n.Attribute("Name") == PioneerXmlFileCache.ProcessedPlaylistName);
            Assert.Equal("1", (string)processed.Element("TRACK").Attribute("Key"));
        }

        [Fact]
        public void Removing_exported_cue_points_leaves_Traktors_beat_grid()
        {
            Export((traktor, pioneer) =>
            {
                // The first export writes both segments, giving the second export existing cues to
                // remove.
                traktor.UpdateEnergySegments(_song, Segments(), true, false);
                pioneer.UpdateEnergySegments(_song, Segments(), true, false, true, false);
            });
            // Captured here to check that the backup made by the second save equals this file.
            var firstExport = File.ReadAllText(_traktorFile);

            Export((traktor, pioneer) =>
            {
                // An empty segment list with the flags swapped removes the cues written before.
                traktor.UpdateEnergySegments(_song, new List<SongEnergySegment>(), false, true);
                pioneer.UpdateEnergySegments(_song, new List<SongEnergySegment>(), false, true, true, true);
            });

            // Only the TYPE 4 grid marker is left in the entry.
            Assert.Equal(new[] { "4" }, TraktorEntry().Elements("CUE_V2").Select(c => (string)c.Attribute("TYPE")));
            Assert.Empty(PioneerTrack().Elements("POSITION_MARK"));
            // The backup keeps the collection as it stood before the last save.
            Assert.Equal(firstExport, File.ReadAllText(Path.Combine(Root, "Traktor", "collection_backup.nml")));
        }

        [Fact]
        public void Serato_marker_blocks_are_read_back_as_written()
        {
            var segments = Segments();

            // Each marker block is written to bytes (or to base64 for M4A) and parsed by a fresh
            // reader, so positions must survive encoding and decoding.
            var v1 = new SeratoV1MarkerReader(new SeratoV1MarkerWriter(new SeratoV1MarkerReader(null)).GetBytes(segments));
            var v2 = new SeratoV2MarkerReader(new SeratoV2MarkerWriter(new SeratoV2MarkerReader()).GetBytes(segments));
            var v2M4a = new SeratoV2MarkerM4aReader(new SeratoV2MarkerWriter(new SeratoV2MarkerReader()).GetBase64(segments));

            // Positions are in milliseconds and are not snapped: 30.26 s stays 30260. V1 blocks
            // are filtered to Type 1 entries.
            Assert.Equal(new[] { 10100, 30260 }, v1.CuePoints.Where(c => c.Type == 1).Select(c => c.Position));
            Assert.Equal(new[] { 10100, 30260 }, v2.CuePoints.Select(c => c.Position));
            Assert.Equal(new[] { 10100, 30260 }, v2M4a.CuePoints.Select(c => c.Position));
            // A writer whose reader already holds the same segments reports that no update is
            // needed.
            Assert.False(new SeratoV2MarkerWriter(v2).ShouldUpdate(segments));
        }

        /// <summary>
        /// The class lists IDisposable itself, so this hiding method, not the fixture's, is the one
        /// the interface calls. It calls base.Dispose itself.
        /// </summary>
        public new void Dispose()
        {
            _settings.ExportToTraktor = _exportedToTraktor;
            _settings.ExportToPioneer = _exportedToPioneer;
            // The custom locations are cleared, not restored to any earlier value.
            _settings.TraktorCustomFileLocation = null;
            _settings.PioneerCustomFileLocation = null;
            base.Dispose();
        }
    }
}
