namespace LANRAVAN.Music.BasicEntities
{
    public struct IntervalsValues
    {
        /// <summary>
        /// Two octaves, 2 * 12 semitones.
        /// </summary>
        public const int PerfectFifteenth = 24;
    }
}
