using System.Collections.Generic;
using System.Linq;
using LANRAVAN.Infrastructure.Extensions;

namespace LANRAVAN.Music.Helpers
{
    public static class PitchesHelper
    {
        /// <summary>
        /// Collapses the input to distinct pitch classes, then lists each class in every MIDI
        /// octave. The output is grouped by class, not sorted.
        /// </summary>
        public static List<int> GetPitchesInAllOctaves(List<int> pitches)
        {
            var pitchesInAllOctaves = new List<int>();
            foreach (var p in pitches.Select(x => x % 12).Distinct())
            {
                pitchesInAllOctaves.AddRange(GetPitchesInAllOctaves(p));
            }

            return pitchesInAllOctaves;
        }

        public static List<int> GetPitchesInAllOctaves(int pitch)
        {
            var pitchInZeroOctave = (int) pitch % 12;
            var output = new List<int>();

            for (var i = 0; i < 11; i++)
            {
                var pitchInCurrentOctave = pitchInZeroOctave + i * 12;

                if (pitchInCurrentOctave < 128)
                    output.Add(pitchInCurrentOctave);
            }

            return output;
        }

        /// <summary>
        /// Returns one pitch per input pitch, in the same order. A pitch class already in the
        /// previous chord reuses the nearest previous pitch of that class. Otherwise the octave
        /// closest to any previous pitch is taken.
        /// </summary>
        public static List<int> MinimizeLeapAllPrevious(HashSet<int> prevChordPitches, List<int> originalChordPitches)
        {
            //for chords it happens sometimes that prev pitches are empty
            if (prevChordPitches.Count == 0)
                return originalChordPitches;

            var result = new List<int>();

            foreach (var pitch in originalChordPitches)
            {
                //Exact match with previous
                if (prevChordPitches.Any(x => x % 12 == pitch % 12))
                {
                    var pitchWithMatchingName = prevChordPitches.Where(x => x % 12 == pitch % 12).ToList();
                    var closest = pitchWithMatchingName.ClosestTo(pitch);
                    result.Add(closest);
                    continue;
                }

                // pitch doesn't match closest preceding
                var minDistance = int.MaxValue;
                // Stays -1 only if every distance equals int.MaxValue; prevChordPitches is
                // non-empty at this point.
                var minPitch = -1;

                var pitchesInAllOctaves = GetPitchesInAllOctaves(pitch);

                foreach (var ppitch in prevChordPitches)
                {
                    var ppitchClosest = pitchesInAllOctaves.ClosestToWithDistance(ppitch);

                    if (ppitchClosest.Item2 < minDistance)
                    {
                        minDistance = ppitchClosest.Item2;
                        minPitch = ppitchClosest.Item1;
                    }
                }

                result.Add(minPitch);
            }

            return result;
        }

        /// <summary>
        /// An empty prevPitches returns originalPitch unchanged.
        /// </summary>
        public static int MinimizeLeapAllPreviousSingle(HashSet<int> prevPitches, int originalPitch)
        {
            return MinimizeLeapAllPrevious(prevPitches, new List<int> {originalPitch})[0];
        }
    }
}
