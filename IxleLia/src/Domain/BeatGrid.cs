/*
 * The beat grid of a song: the times of its beats in seconds. A normalized beat position is a
 * fractional index into that list, interpolated between neighbouring beats and extrapolated
 * past either end with the spacing of the outer pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Data;
using IxleLia.Helpers;

namespace IxleLia.Domain
{
    public class BeatGrid
    {
        private readonly double[] _beats;

        public BeatGrid(IEnumerable<double> beats)
        {
            _beats = beats.ToArray();
        }

        public IList<double> Beats => Array.AsReadOnly(_beats);

        /// <summary>
        /// The time of the last beat in seconds, or 0 for an empty grid.
        /// </summary>
        public double LastBeat => _beats.Length == 0 ? 0 : _beats[_beats.Length - 1];

        /// <summary>
        /// Beats at 10.0 and 10.5 give position 1.5 at 10.75 s and -2 at 9.0 s. A grid of fewer
        /// than two beats has no spacing, so every time is at position 0.
        /// </summary>
        public double GetNormalizedBeatPosition(double seconds)
        {
            if (_beats.Length < 2)
            {
                return 0;
            }

            // The pair that holds the time; times outside the grid use the first or last pair.
            int lowerIndex = 0;
            for (int i = 1; i < _beats.Length - 1; i++)
            {
                if (_beats[i] > seconds)
                {
                    break;
                }
                lowerIndex = i;
            }

            var beat1 = _beats[lowerIndex];
            var beat2 = _beats[lowerIndex + 1];
            if (beat2 <= beat1)
            {
                return lowerIndex;
            }

            return lowerIndex + (seconds - beat1) / (beat2 - beat1);
        }

        /// <summary>
        /// The inverse of GetNormalizedBeatPosition: beats at 10.0 and 10.5 give 11.5 s at
        /// position 3.
        /// </summary>
        public double GetTimeAtNormalizedBeatPosition(double beatPosition)
        {
            if (_beats.Length == 0)
            {
                return 0;
            }
            if (_beats.Length < 2)
            {
                return _beats[0];
            }

            var lowerIndex = (int)Math.Floor(beatPosition);
            lowerIndex = Math.Max(0, Math.Min(lowerIndex, _beats.Length - 2));

            var beat1 = _beats[lowerIndex];
            var beat2 = _beats[lowerIndex + 1];
            return beat1 + (beatPosition - lowerIndex) * (beat2 - beat1);
        }

        /// <summary>
        /// Seconds at a beat position; the same mapping as GetTimeAtNormalizedBeatPosition.
        /// </summary>
        public double BeatToTime(double beat)
        {
            return GetTimeAtNormalizedBeatPosition(beat);
        }

        /// <summary>
        /// The index of the beat nearest the time, e.g. 2 for position 2.4 and 3 for 2.6. The
        /// tolerance is the catch distance the editors use for their hit tests; the nearest beat is
        /// returned whatever the distance, so an edit at the pointer still lands on a beat.
        /// </summary>
        public int FindBeatClosestToTime(double seconds, double tolerance)
        {
            return (int)Math.Round(GetNormalizedBeatPosition(seconds), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Rounds the time onto a whole beat: floor(position + round). A round of 0.5 gives the
        /// nearest beat, 0 the beat at or before the time.
        /// </summary>
        public TimeSpan SnapTimeToNearestBeat(TimeSpan time, float round = 0.5f)
        {
            var beat = Math.Floor(GetNormalizedBeatPosition(time.TotalSeconds) + round);
            return TimeSpanHelper.GetPreciseTimeSpanFromSeconds(GetTimeAtNormalizedBeatPosition(beat));
        }

        /// <summary>
        /// Returns a copy of the segment whose start and end lie on multiples of snapSize beats,
        /// e.g. 1.0 for whole beats. A snap size of 0 or less keeps the exact times.
        /// </summary>
        public SongEnergySegment SnapToNearestBeat(SongEnergySegment segment, double snapSize)
        {
            if (snapSize <= 0)
            {
                return segment;
            }

            return new SongEnergySegment(SnapToGrid(segment.StartTime, snapSize), SnapToGrid(segment.EndTime, snapSize), segment.Energy);
        }

        private TimeSpan SnapToGrid(TimeSpan time, double snapSize)
        {
            var beat = Math.Round(GetNormalizedBeatPosition(time.TotalSeconds) / snapSize, MidpointRounding.AwayFromZero) * snapSize;
            return TimeSpanHelper.GetPreciseTimeSpanFromSeconds(GetTimeAtNormalizedBeatPosition(beat));
        }

        /// <summary>
        /// Returns a grid whose beats reach the end of the song, adding beats after the last one
        /// with the spacing of the last pair until one lies at or past the duration. A grid of
        /// fewer than two beats, or one that does not increase at its end, is returned as is.
        /// </summary>
        public BeatGrid ExtendBeatGridToCoverSong(TimeSpan duration)
        {
            if (_beats.Length < 2)
            {
                return this;
            }

            var interval = _beats[_beats.Length - 1] - _beats[_beats.Length - 2];
            if (interval <= 0)
            {
                return this;
            }

            var beats = _beats.ToList();
            var last = beats[beats.Count - 1];
            for (var i = 1; beats[beats.Count - 1] < duration.TotalSeconds; i++)
            {
                beats.Add(last + i * interval);
            }

            return new BeatGrid(beats);
        }
    }
}
