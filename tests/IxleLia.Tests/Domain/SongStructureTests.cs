/*
 * Checks how SongStructure builds time-based energy and key segments, both from analysis cue
 * points and from beat-based edits. It also checks how the overall energy level and the main key
 * are picked by total duration. A final test confirms a structure survives a Newtonsoft.Json round
 * trip with its segments intact.
 */
using System;
using System.Collections.Generic;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Models;
using Newtonsoft.Json;
using Xunit;

namespace IxleLia.Tests.Domain
{
    public class SongStructureTests
    {
        /// <summary>
        /// Builds an energy segment from seconds, so the expected values below read as plain times.
        /// </summary>
        private static SongEnergySegment Energy(double start, double end, int level) =>
            new SongEnergySegment(TimeSpan.FromSeconds(start), TimeSpan.FromSeconds(end), level);

        /// <summary>
        /// Builds a key segment from seconds and Camelot notation, such as "8A".
        /// </summary>
        private static SongSegment Key(double start, double end, string camelot) =>
            new SongSegment { StartTime = TimeSpan.FromSeconds(start), EndTime = TimeSpan.FromSeconds(end), KeyResult = CamelotKey.FromCamelot(camelot) };

        [Fact]
        public void Analysis_cue_points_become_energy_segments_up_to_the_end_of_the_song()
        {
            // The first tuple item is the start in seconds and the second is the level, as the
            // assertion shows. They are given out of time order on purpose.
            var cuePoints = new List<Tuple<double, int>> { Tuple.Create(60.0, 6), Tuple.Create(0.0, 3) };

            // The 200 s duration passed here becomes the end of the last energy segment.
            var structure = SongStructure.CreateFromKeySegmentsAndCuePoints(new BeatGrid(new[] { 0.0, 0.5 }), new List<SongSegment> { Key(0, 200, "8A") },
                cuePoints, 120, TimeSpan.FromSeconds(200), 0, "song.mp3");

            // The cue points come out sorted by time, and each segment runs to the next cue's
            // start: 0–60 at level 3, then 60–200 at level 6.
            Assert.Equal(new[] { Energy(0, 60, 3), Energy(60, 200, 6) }, structure.EnergySegments);
            Assert.Single(structure.KeySegments);
        }

        [Fact]
        public void Overall_energy_is_the_level_with_the_longest_total_time_and_the_higher_on_a_tie()
        {
            // Level 4 totals 30 + 30 = 60 s, against 40 s for level 7, so 4 wins even though it is
            // split into two segments.
            var structure = new SongStructure { EnergySegments = { Energy(0, 30, 4), Energy(30, 70, 7), Energy(70, 100, 4) } };
            Assert.Equal(4, structure.CalculateOverallEnergy());

            // Both levels total 30 s here, so the tie goes to the higher level, 7.
            var tied = new SongStructure { EnergySegments = { Energy(0, 30, 4), Energy(30, 60, 7) } };
            Assert.Equal(7, tied.CalculateOverallEnergy());
        }

        [Fact]
        public void Main_key_is_the_key_heard_longest()
        {
            // 8A totals 40 + 20 = 60 s, against 70 s for 9A.
            var structure = new SongStructure { KeySegments = { Key(0, 40, "8A"), Key(40, 110, "9A"), Key(110, 130, "8A") } };

            Assert.Equal(CamelotKey.FromCamelot("9A"), structure.CalculateMainKey());
            // An empty structure has no key to pick, so CamelotKey.None is expected.
            Assert.Equal(CamelotKey.None, new SongStructure().CalculateMainKey());
        }

        [Fact]
        public void Edited_key_segments_in_beats_are_saved_in_song_time()
        {
            // Beats start at 1.0 s, 0.5 s apart. Beat 0 therefore maps to 1 s and beat 16 to 1 +
            // 16 × 0.5 = 9 s.
            var grid = new BeatGrid(new[] { 1.0, 1.5 });

            // The KeySegment's beat range 0–16 must be converted to seconds using the grid.
            var structure = SongStructure.CreateFromStructure(grid, new[] { Energy(1, 9, 5) },
                new[] { new KeySegment(0, 16, CamelotKey.FromCamelot("8A"), true, 0.7, 0.4) });

            var key = Assert.Single(structure.KeySegments);
            Assert.Equal(TimeSpan.FromSeconds(1), key.StartTime);
            Assert.Equal(TimeSpan.FromSeconds(9), key.EndTime);
            // The true and 0.7 passed to KeySegment come back as IsSingleNote and KeyConfidence.
            Assert.True(key.IsSingleNote);
            Assert.Equal(0.7, key.KeyConfidence);
        }

        [Fact]
        public void A_stored_structure_reads_back_with_its_segments()
        {
            var structure = new SongStructure { EnergySegments = { Energy(2, 30, 5) }, KeySegments = { Key(2, 30, "11B") } };

            // The round trip goes through a JSON string, so segment equality below depends on
            // value equality, not on the same instances.
            var read = JsonConvert.DeserializeObject<SongStructure>(JsonConvert.SerializeObject(structure));

            Assert.Equal(structure.EnergySegments, read.EnergySegments);
            Assert.Equal(CamelotKey.FromCamelot("11B"), Assert.Single(read.KeySegments).KeyResult);
            // The grid rebuilt at 120 for a 30 s song puts its first beat at 2 s, which is where
            // the stored segments begin.
            Assert.Equal(2, read.CreateBeatGrid(120, TimeSpan.FromSeconds(30)).Beats[0]);
        }
    }
}
