using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace IxleLia.Audio.Pioneer
{
    /// <summary>
    /// Moves cue points onto the beat grid taken from a collection TRACK element.
    /// </summary>
    class PioneerBeatGridService : IPioneerBeatGridService, IService
    {
        private readonly IPioneerXDocReader _xDocReader;

        public PioneerBeatGridService(IPioneerXDocReader xDocReader)
        {
            _xDocReader = xDocReader;
        }

        public IList<SongEnergySegment> AdjustCuePointsToBeatGrid(XElement songElement, IList<SongEnergySegment> energySegments)
        {
            try
            {
                var beatGridTimes = _xDocReader.GetBeatGridTimes(songElement);
                var songLength = _xDocReader.GetSongLength(songElement);

                // Without tempo entries or a positive length the segments come back unchanged.
                if (beatGridTimes == null || beatGridTimes.Count() == 0 || !songLength.HasValue)
                {
                    return energySegments;
                }

                var gridSections = GetGridSections(beatGridTimes.ToList(), songLength.Value);

                var quarters = new List<double>();
                foreach (var section in gridSections)
                {
                    var start = section.Start;
                    var tempo = section.Tempo;
                    // One section with a non-positive tempo stops all snapping; otherwise the beat
                    // length would be infinite or negative.
                    if (tempo <= 0)
                    {
                        return energySegments;
                    }

                    var beatLength = GetBeatLength(tempo);

                    // A beat starting within half a beat of the section end is left out, e.g. a
                    // 120 BPM section (0.5 s beats) ending at 10.2 s gets its last beat at 9.5 s,
                    // not 10.0 s.
                    while (start < section.End - beatLength / 2)
                    {
                        quarters.Add(start);
                        start = start + beatLength;
                    }
                }

                // Snap each cue point to the nearest beat.
                foreach (var cue in energySegments)
                {
                    var originalTime = cue.StartTime.TotalSeconds;

                    // BinarySearch needs the list in ascending order; the entries are sorted by
                    // start time, so the sections follow on in order.
                    int idx = quarters.BinarySearch(originalTime);
                    if (idx < 0)
                    {
                        int nextIdx = ~idx;

                        // Leave cue points after the last beat untouched
                        if (nextIdx != quarters.Count)
                        {
                            if (nextIdx > 0)
                            {
                                // Pick whichever's closer
                                var nextDif = quarters[nextIdx] - originalTime;
                                var prevDif = originalTime - quarters[nextIdx - 1];
                                // On a tie the later beat wins, because only a strictly larger
                                // next gap moves the index back.
                                if (nextDif > prevDif)
                                {
                                    nextIdx--;
                                }
                            }

                            // Changes the segments passed in, which are also the ones returned.
                            cue.StartTime = TimeSpan.FromSeconds(quarters[nextIdx]);
                        }
                    }
                }
            } catch (Exception e)
            {
                // On an error the segments are returned, possibly with only some of them snapped.
                Tracing.TraceHandledError("Error while adjusting cue points to Pioneer beat grid", e);
            }
            return energySegments;
        }

        private List<GridSection> GetGridSections(List<PioneerTempoEntry> times, double songLength)
        {
            var sections = new List<GridSection>(times.Count);

            for(int i = 0; i < times.Count; i++)
            {
                var section = new GridSection
                {
                    Start = times[i].StartTime,
                    Tempo = times[i].Tempo
                };

                if (i + 1 < times.Count)
                {
                    section.End = times[i + 1].StartTime;
                }
                else
                {
                    // The last section runs to the end of the song.
                    section.End = songLength;
                }

                sections.Add(section);
            }
            return sections;
        }

        private double GetBeatLength(double bpm)
        {
            // Seconds per beat, e.g. 128 BPM gives 0.46875 s.
            return 60.0 / bpm;
        }

        private class GridSection
        {
            public double Start
            {
                get;
                set;
            }

            public double Tempo
            {
                get;
                set;
            }

            public double End
            {
                get;
                set;
            }
        }
    }
}
