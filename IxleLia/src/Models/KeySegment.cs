/*
 * A key segment measured in whole beats of the beat grid, as the editor hands it back when a
 * structure is saved.
 */
using IxleLia.Data;

namespace IxleLia.Models
{
    public class KeySegment
    {
        public KeySegment(int startBeat, int endBeat, CamelotKey key, bool isSingleNote, double keyConfidence, double volume)
        {
            StartBeat = startBeat;
            EndBeat = endBeat;
            Key = key;
            IsSingleNote = isSingleNote;
            KeyConfidence = keyConfidence;
            Volume = volume;
        }

        public int StartBeat { get; }
        public int EndBeat { get; }
        public CamelotKey Key { get; }
        public bool IsSingleNote { get; }
        public double KeyConfidence { get; }
        public double Volume { get; }
    }
}
