/*
 * Tests the cue point development service against a library fixture. The first test writes WAV
 * files with loud bursts, stores one of them as an analysed song with a tempo and energy segments,
 * and checks how the service scores its predicted cue points. The second test checks that
 * parameters saved to a JSON file are read back by a new instance. The "Startup" collection makes
 * xUnit run this class one after the other with the other classes in that collection, never in
 * parallel with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxleLia.CuePointDev;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Tests.Library;
using Xunit;

namespace IxleLia.Tests.Playback
{
    [Collection("Startup")]
    public class CuePointDevTests : LibraryFixture
    {
        [Fact]
        public async Task Detected_cue_points_are_scored_against_the_stored_ones_of_analysed_songs()
        {
            // Loud passages start at 8 s and 24 s, on beats 16 and 48 at 120 BPM.
            var song = TestWave.Write(Path.Combine(Root, "song.wav"), 40, 8, 24);
            // This 5-second file has no bursts and is never saved to the collection, so it has no
            // analysis; the single result asserted below shows it is left out.
            var notAnalysed = TestWave.Write(Path.Combine(Root, "other.wav"), 5);
            SaveSongs(new[] { song });
            var songId = CollectionManager.FindSongByFileName(song).Value;
            await CollectionManager.UpdateSongAsync(songId, s => s.Tempo = 120);
            await CollectionManager.UpdateSongStructure(songId, new SongStructure
            {
                EnergySegments = new List<SongEnergySegment>
                {
                    new SongEnergySegment(TimeSpan.Zero, TimeSpan.FromSeconds(8), 3),
                    new SongEnergySegment(TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(24), 7),
                    new SongEnergySegment(TimeSpan.FromSeconds(24), TimeSpan.FromSeconds(40), 7)
                }
            });
            // The tempo and structure updates must reach the database before the service reads the
            // songs back.
            WaitForDatabaseWrites();

            var service = new CuePointDevService(CollectionManager, Path.Combine(Root, "parameters.json"));
            var results = await service.CalculateCuePointPerformance(new List<string> { song, notAnalysed });

            var result = Assert.Single(results);
            Assert.Equal(song, result.FilePath);
            // At 120 BPM a beat lasts 60 / 120 = 0.5 s, so the 0.25 s tolerance is half a beat
            // either side of each burst.
            Assert.Contains(result.PredictedCuePoints, c => Math.Abs(c.StartTime.TotalSeconds - 8) < 0.25);
            Assert.Contains(result.PredictedCuePoints, c => Math.Abs(c.StartTime.TotalSeconds - 24) < 0.25);
            Assert.True(result.HitCount >= 2);
            // Every predicted cue point counts as either a hit or a miss.
            Assert.Equal(result.PredictedCuePoints.Count - result.HitCount, result.MissCount);
            Assert.Equal(1.0, service.AnalysisProgress);
            Assert.StartsWith("Mean hit rate", service.AnalysisResultsText);
        }
    }

    public class CuePointDevParameterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own parameters file,
        /// which Dispose deletes.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "ixlelia-cuedev-" + Guid.NewGuid().ToString("N") + ".json");

        [Fact]
        public void Saved_parameters_are_read_back_by_the_next_session()
        {
            // No collection manager is passed, because building the service and saving its
            // parameters need none here.
            var service = new CuePointDevService(null, _file);
            service.AnalysisParameters.First().Value = 4.5;
            service.SaveToDB();

            var next = new CuePointDevService(null, _file);

            Assert.Equal(4.5, next.AnalysisParameters.First().Value);
            // The parameters that were not changed must also come back with their saved values.
            Assert.Equal(service.AnalysisParameters.Skip(1).Select(p => p.Value), next.AnalysisParameters.Skip(1).Select(p => p.Value));
        }

        public void Dispose()
        {
            File.Delete(_file);
        }
    }
}
