using System.Collections.Generic;
using System.Linq;

namespace LANRAVAN.Music.Chords
{
    /// <summary>
    /// Each lane selects a note of the chord by index and raises or lowers it by whole octaves.
    /// </summary>
    public class Voicing
    {
        public List<VoicingLane> Data { get; set; }

        public Voicing()
        {
        }

        /// <summary>
        /// A final pitch found exactly in originalPitches keeps its index with no shift. Otherwise
        /// it maps to the first original note with the same pitch class, e.g. original 60 and final
        /// 72 give lane (0, 1). A pitch class absent from originalPitches throws
        /// KeyNotFoundException.
        /// </summary>
        public Voicing(List<int> originalPitches, List<int> finalPitches)
        {
            var pitchClassToIndex = new Dictionary<int, int>();
            var zeroIndexPitchToIndexes = new Dictionary<int, List<int>>();

            void AddOrAppend(Dictionary<int, List<int>> dict, int key, int value)
            {
                if (dict.ContainsKey(key))
                    dict[key].Add(value);
                else
                    dict.Add(key, new List<int> {value});
            }

            for (var index = 0; index < originalPitches.Count; index++)
            {
                var pitch = originalPitches[index];

                var zeroIndex = pitch % 12;
                
                // Maps each index to its original pitch; it is used for the octave arithmetic
                // below.
                pitchClassToIndex.Add(index, originalPitches[index]);
                AddOrAppend(zeroIndexPitchToIndexes, zeroIndex, index);
            }

            var outputData = new List<VoicingLane>();

            foreach (var finalPitch in finalPitches)
            {
                var noteIndex = originalPitches.IndexOf(finalPitch);
                if (noteIndex > -1)
                {
                    outputData.Add(new VoicingLane(noteIndex, 0));
                }
                else
                {
                    var zeroIndex = finalPitch % 12;
                    var noteDegreeBasedIndex = zeroIndexPitchToIndexes[zeroIndex].First();
                    // Integer division truncates toward zero, and the difference is always a
                    // multiple of 12 because the pitch classes match.
                    var octaveShift = (finalPitch - pitchClassToIndex[noteDegreeBasedIndex]) / 12;
                    outputData.Add(new VoicingLane(noteDegreeBasedIndex, octaveShift));
                }
            }

            Data = outputData;
        }

        /// <summary>
        /// Lane i plays chord note i unshifted, e.g. 3 gives (0,0), (1,0), (2,0).
        /// </summary>
        public static Voicing Basic(int notesCount = 3)
        {
            var v = new Voicing();
            v.Data = new List<VoicingLane>();
            for (var i = 0; i < notesCount; i++)
            {
                v.Data.Add(new VoicingLane(i, 0));
            }

            return v;
        }

        /// <summary>
        /// Lanes are compared in order, so the same lanes in a different order do not match.
        /// </summary>
        public bool IsMatch(Voicing other)
        {
            if (other.Data.Count != Data.Count)
                return false;

            for (var index = 0; index < other.Data.Count; index++)
            {
                var l1 = other.Data[index];
                var l2 = Data[index];

                if (!l1.IsMatch(l2))
                    return false;
            }

            return true;
        }

        public Voicing Clone() =>
            new (){Data = Data.Select(lane => lane.Clone()).ToList()};
    }

    public class VoicingLane
    {
        public int ChordNoteIndex { get; set; }

        public int OctaveShift { get; set; }

        public VoicingLane()
        {
        }

        public VoicingLane(int chordNoteIndex, int octaveShift)
        {
            ChordNoteIndex = chordNoteIndex;
            OctaveShift = octaveShift;
        }

        public bool IsMatch(VoicingLane other)
        {
            if (other.ChordNoteIndex != ChordNoteIndex)
                return false;

            if (other.OctaveShift != OctaveShift)
                return false;

            return true;
        }

        public VoicingLane Clone() => new(ChordNoteIndex, OctaveShift);
    }
}
