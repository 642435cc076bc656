/*
 * Checks how BeatGrid converts between seconds and fractional beat positions on a grid whose
 * spacing changes partway through. It also covers finding the nearest beat, snapping times and
 * energy segments, and extending a grid to the song's length.
 */
using System;
using IxleLia.Data;
using IxleLia.Domain;
using Xunit;

namespace IxleLia.Tests.Domain
{
    public class BeatGridTests
    {
        // Beats 0.5 s apart, then 0.25 s apart from 2.0 s on (a tempo change).
        private static readonly BeatGrid ChangingTempo = new BeatGrid(new[] { 0.0, 0.5, 1.0, 1.5, 2.0, 2.25, 2.5 });

        [Theory]
        [InlineData(0.25, 0.5)]
        [InlineData(1.75, 3.5)]
        [InlineData(2.125, 4.5)]
        [InlineData(3.0, 8.0)]
        [InlineData(-1.0, -2.0)]
        public void Beat_positions_follow_the_beat_nearest_before_the_time(double seconds, double position)
        {
            // Positions interpolate between neighbouring beats and extrapolate past either end at
            // that end's spacing. For example, 2.125 s is halfway from beat 4 (2.0 s) to beat 5
            // (2.25 s), giving 4.5. At the end, 3.0 s is 0.5 s past beat 6 at 0.25 s spacing,
            // giving 8. At the start, -1.0 s at 0.5 s spacing gives -2.
            Assert.Equal(position, ChangingTempo.GetNormalizedBeatPosition(seconds), 9);
            // The inverse mapping must give back the same seconds to nine decimal places.
            Assert.Equal(seconds, ChangingTempo.GetTimeAtNormalizedBeatPosition(position), 9);
        }

        [Fact]
        public void Closest_beat_and_snapping_use_the_grid()
        {
            // 2.2 s is 0.05 s from beat 5 at 2.25 s but 0.2 s from beat 4 at 2.0 s, so index 5 is
            // expected.
            Assert.Equal(5, ChangingTempo.FindBeatClosestToTime(2.2, 0.1));
            // 1.2 s is 0.2 s from 1.0 s and 0.3 s from 1.5 s.
            Assert.Equal(TimeSpan.FromSeconds(1.0), ChangingTempo.SnapTimeToNearestBeat(TimeSpan.FromSeconds(1.2)));
        }

        [Fact]
        public void Cue_segments_snap_to_whole_beats_only_with_a_snap_size()
        {
            var segment = new SongEnergySegment(TimeSpan.FromSeconds(0.6), TimeSpan.FromSeconds(2.2), 5);

            // With a snap size of 1.0, both ends move to their nearest beat: 0.6 s goes to 0.5 s
            // and 2.2 s goes to 2.25 s.
            var snapped = ChangingTempo.SnapToNearestBeat(segment, 1.0);
            Assert.Equal(TimeSpan.FromSeconds(0.5), snapped.StartTime);
            Assert.Equal(TimeSpan.FromSeconds(2.25), snapped.EndTime);
            Assert.Equal(5, snapped.Energy);

            // A snap size of zero returns a segment equal to the input.
            Assert.Equal(segment, ChangingTempo.SnapToNearestBeat(segment, 0.0));
        }

        [Fact]
        public void Extended_grid_reaches_the_end_of_the_song_at_the_last_spacing()
        {
            // The last spacing of 0.5 s repeats until a beat passes the 12.2 s song end, so 12.5 s
            // is the final beat.
            var grid = new BeatGrid(new[] { 10.0, 10.5 }).ExtendBeatGridToCoverSong(TimeSpan.FromSeconds(12.2));

            Assert.Equal(new[] { 10.0, 10.5, 11.0, 11.5, 12.0, 12.5 }, grid.Beats);
            Assert.Equal(12.5, grid.LastBeat);
        }
    }
}
