using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IxleLia.Data;
using IxleLia.Services;

namespace IxleLia.Audio.Traktor
{
    /// <summary>
    /// Moves cue points onto the beat grid of a collection ENTRY: the grid runs from each grid
    /// marker at the song's tempo (TEMPO BPM), and a cue takes the nearest beat of the marker at or
    /// before it (the first marker for cues before it). Cues that land on the same beat are kept
    /// once, since Traktor's cues must not overlap.
    /// </summary>
    class TraktorBeatGridService : ITraktorBeatGridService, IService
    {
        private readonly ITraktorXDocReader _xDocReader;

        public TraktorBeatGridService(ITraktorXDocReader xDocReader)
        {
            _xDocReader = xDocReader;
        }

        public IList<SongEnergySegment> AdjustCuePointsToBeatGrid(XElement songElement, IList<SongEnergySegment> energySegments)
        {
            var gridTimes = _xDocReader.GetBeatGridTimes(songElement).ToList();
            var bpm = _xDocReader.GetSongBPM(songElement);

            // Without a grid marker or a tempo the segments come back unchanged.
            if (gridTimes.Count == 0 || !bpm.HasValue)
                return energySegments;

            var songLength = _xDocReader.GetSongLength(songElement);
            var beatLength = 60.0 / bpm.Value;
            var adjusted = new List<SongEnergySegment>();

            foreach (var segment in energySegments)
            {
                var time = segment.StartTime.TotalSeconds;
                var anchor = gridTimes.Where(t => t <= time).DefaultIfEmpty(gridTimes[0]).Last();

                var snapped = anchor + Math.Round((time - anchor) / beatLength) * beatLength;
                if (snapped < 0)
                    snapped += beatLength;

                // Cues past the end of the song are left where they are.
                if (songLength.HasValue && snapped > songLength.Value)
                    snapped = time;

                var startTime = TimeSpan.FromSeconds(snapped);
                if (adjusted.Any(a => a.StartTime == startTime))
                    continue;

                // New segments, so the caller's list (also exported elsewhere) is left as it was.
                adjusted.Add(new SongEnergySegment(startTime, segment.EndTime, segment.Energy));
            }

            return adjusted;
        }
    }
}
