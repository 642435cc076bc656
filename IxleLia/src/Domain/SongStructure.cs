/*
 * The analysed structure of a song: energy segments (cue points) and key segments, both in
 * song time. It is stored as JSON in SerializedSongStructure, so it holds plain lists only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Data;
using IxleLia.Helpers;
using IxleLia.Models;

namespace IxleLia.Domain
{
    public class SongStructure
    {
        public SongStructure()
        {
            EnergySegments = new List<SongEnergySegment>();
            KeySegments = new List<SongSegment>();
        }

        public IList<SongEnergySegment> EnergySegments { get; set; }

        public IList<SongSegment> KeySegments { get; set; }

        /// <summary>
        /// Each cue point starts an energy segment that ends at the next cue point; the last one
        /// ends at the end of the song. Cue points at 0 s (level 3) and 60 s (level 6) in a 200 s
        /// song give 0–60 s at 3 and 60–200 s at 6. The cue times are kept as the analysis gave
        /// them; the key segments are taken as they are.
        /// </summary>
        public static SongStructure CreateFromKeySegmentsAndCuePoints(BeatGrid beatGrid, IEnumerable<SongSegment> keySegments, IEnumerable<Tuple<double, int>> cuePoints,
            double tempo, TimeSpan duration, double downbeatTime, string fileName)
        {
            var orderedCuePoints = cuePoints.OrderBy(c => c.Item1).ToList();
            var energySegments = new List<SongEnergySegment>();
            for (var i = 0; i < orderedCuePoints.Count; i++)
            {
                var startTime = TimeSpanHelper.GetPreciseTimeSpanFromSeconds(orderedCuePoints[i].Item1);
                var endTime = i + 1 < orderedCuePoints.Count
                    ? TimeSpanHelper.GetPreciseTimeSpanFromSeconds(orderedCuePoints[i + 1].Item1)
                    : duration;
                energySegments.Add(new SongEnergySegment(startTime, endTime, orderedCuePoints[i].Item2));
            }

            return new SongStructure
            {
                EnergySegments = energySegments,
                KeySegments = keySegments.OrderBy(k => k.StartTime).ToList()
            };
        }

        /// <summary>
        /// Builds a structure from edited segments: the energy segments are already in time, the
        /// key segments are in beats of the grid and are turned into time here.
        /// </summary>
        public static SongStructure CreateFromStructure(BeatGrid beatGrid, IEnumerable<SongEnergySegment> energySegments, IEnumerable<KeySegment> keySegments)
        {
            return new SongStructure
            {
                EnergySegments = energySegments.ToList(),
                KeySegments = keySegments.Select(k => new SongSegment
                {
                    StartTime = TimeSpanHelper.GetPreciseTimeSpanFromSeconds(beatGrid.BeatToTime(k.StartBeat)),
                    EndTime = TimeSpanHelper.GetPreciseTimeSpanFromSeconds(beatGrid.BeatToTime(k.EndBeat)),
                    KeyResult = k.Key,
                    IsSingleNote = k.IsSingleNote,
                    KeyConfidence = k.KeyConfidence,
                    Volume = k.Volume
                }).ToList()
            };
        }

        /// <summary>
        /// A constant-tempo grid whose beat 0 is the start of the first energy segment (else of
        /// the first key segment, else 0 s), as the players place their downbeat, extended to the
        /// end of the song. Without a tempo the grid has a single beat.
        /// </summary>
        public BeatGrid CreateBeatGrid(double tempo, TimeSpan duration)
        {
            var firstBeat = 0.0;
            if (EnergySegments != null && EnergySegments.Count > 0)
                firstBeat = EnergySegments[0].StartTime.TotalSeconds;
            else if (KeySegments != null && KeySegments.Count > 0)
                firstBeat = KeySegments[0].StartTime.TotalSeconds;

            if (tempo <= 0)
            {
                return new BeatGrid(new[] { firstBeat });
            }

            return new BeatGrid(new[] { firstBeat, firstBeat + 60.0 / tempo }).ExtendBeatGridToCoverSong(duration);
        }

        /// <summary>
        /// The energy level with the longest total time. On a tie the higher level wins. First
        /// throws when there are no segments.
        /// </summary>
        public int CalculateOverallEnergy()
        {
            return EnergySegments
                .GroupBy(s => s.Energy)
                .Select(group => new
                {
                    TotalDuration = group.Sum(s => (s.EndTime - s.StartTime).TotalSeconds),
                    Energy = group.Key
                })
                .OrderByDescending(t => t.TotalDuration)
                .ThenByDescending(t => t.Energy)
                .First()
                .Energy;
        }

        /// <summary>
        /// The key with the longest total time over the key segments; on a tie the key that
        /// comes first in the song wins. CamelotKey.None when there are no key segments.
        /// </summary>
        public CamelotKey CalculateMainKey()
        {
            var mainKey = KeySegments
                .Where(s => s.KeyResult != null)
                .GroupBy(s => s.KeyResult)
                .Select(group => new
                {
                    TotalDuration = group.Sum(s => (s.EndTime - s.StartTime).TotalSeconds),
                    Key = group.Key
                })
                .OrderByDescending(t => t.TotalDuration)
                .FirstOrDefault();

            return mainKey?.Key ?? CamelotKey.None;
        }
    }
}
