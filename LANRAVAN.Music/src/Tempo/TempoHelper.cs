namespace LANRAVAN.Music.Tempo
{
    public static class TempoHelper
    {
        /// <summary>
        /// Tempo is in beats per minute; at 120 one beat lasts 60000 / 120 = 500 ms. A zero tempo
        /// yields infinity.
        /// </summary>
        public static double MillisecondsInOneBeat(double tempo)
        {
            return 60000 / tempo;
        }

        /// <summary>
        /// At 120 bpm, 1,000,000 microseconds gives 1e6 * 120 / 6e7 = 2 beats.
        /// </summary>
        public static double MicrosecondsToBeats(long microSec, double tempo)
        {
            return (microSec * tempo) / 60000000;
        }

        /// <summary>
        /// At 120 bpm, 4 beats take 4 * 60 / 120 = 2 seconds.
        /// </summary>
        public static double BeatsToSeconds(double beats, double tempo)
        {
            return beats * 60 / tempo;
        }

        public static double SecondsToBeats(double seconds, double tempo)
        {
            return (seconds * tempo) / 60;
        }
    }
}
