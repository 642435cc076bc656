/*
 * Derives tempo, meter, tempo steadiness and phrase length from the list of beat-grid points.
 * Every method reads the list on each call, so results follow any edits to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxleLia.CuePointDev
{
    public class BeatGrid
    {
        public double GetTempo()
        {
            if ((BeatGridPoints?.Count ?? 0) < 2)
                return 0;
            var first = BeatGridPoints[0];
            var last = BeatGridPoints[BeatGridPoints.Count - 1];
            // Average tempo between the first and last points; the 60 turns beats per time unit
            // into beats per minute when Time is in seconds, so 128 beats over 60 s gives 128.
            return 60 * (last.BeatIndex - first.BeatIndex) / (last.Time - first.Time);
        }

        public int GetBeatsPerMeasure()
        {
            if ((BeatGridPoints?.Count ?? 0) < 1)
                return 4;
            return BeatGridPoints[0].BeatsPerMeasure;
        }

        public bool GetHasFixedTempo()
        {
            // With fewer than two points there is no span that could vary, so the tempo counts as
            // fixed.
            if ((BeatGridPoints?.Count ?? 0) < 2)
                return true;
            const double maxDeviation = 0.01;
            var tempo = GetTempo();
            // Every consecutive pair must stay within 0.01 of the overall tempo, and a single
            // segment outside that makes the result false.
            for (int i = 0; i < BeatGridPoints.Count - 1; i++)
            {
                var first = BeatGridPoints[i];
                var last = BeatGridPoints[i + 1];
                double nextTempo = (60 * (last.BeatIndex - first.BeatIndex) / (last.Time - first.Time));
                if (Math.Abs(nextTempo - tempo) > maxDeviation)
                    return false;
            }
            return true;
        }

        public List<BeatGridPoint> BeatGridPoints = new List<BeatGridPoint>();

        public int GetPhraseLengthHCF()
        {
            int beatsPerMeasure = GetBeatsPerMeasure();
            // Starts at eight measures. For each gap between points it takes the largest value,
            // starting at 8 × beatsPerMeasure and halving down to 2, that divides the gap, or 1 if
            // none does, and it keeps the smallest of these. With four beats per measure, gaps of
            // 64 and 48 beats give 32 and 16, so the result is 16.
            int hcf = 8 * beatsPerMeasure;
            for (int i = 0; i < BeatGridPoints.Count - 1; i++)
            {
                int beatLength = BeatGridPoints[i + 1].BeatIndex - BeatGridPoints[i].BeatIndex;
                int beatLeftover = 1;
                for (int j = 8 * beatsPerMeasure; j >= 2; j /= 2)
                {
                    if (beatLength % j == 0)
                    {
                        beatLeftover = j;
                        break;
                    }
                }
                hcf = Math.Min(hcf, beatLeftover);
            }
            return hcf;
        }
    }
    
}
