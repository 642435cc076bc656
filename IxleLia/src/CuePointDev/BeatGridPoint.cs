/*
 * One beat-grid marker; beats per measure defaults to four.
 */
namespace IxleLia.CuePointDev
{
    public class BeatGridPoint
    {
        public double Time;
        public int BeatIndex;
        public int BeatInPhrase;
        public int BeatsPerMeasure = 4;
    }
}
