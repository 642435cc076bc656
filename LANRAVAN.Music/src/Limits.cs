using System;

namespace LANRAVAN.Music
{
    public static class Limits
    {
        public const double MinimumNoteLength = 0.0625;
        public const int BeatPrecisionDigits = 10;
        public const double MinimumIdeaBoxDuration = 0.25;

        /// <summary>
        /// Scale factor for rounding beat values to BeatPrecisionDigits decimals, e.g. 10^10.
        /// </summary>
        public static readonly double BeatPrecisionDelta = Math.Pow(10, BeatPrecisionDigits);
    }
}
