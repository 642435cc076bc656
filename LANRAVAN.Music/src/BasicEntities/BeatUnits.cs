namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Lengths counted in quarter notes, so a whole note is 4.0.
    /// </summary>
    public struct BeatUnits
    {
        public const double OneFull = 4.0; 
        public const double OneSecond = 2.0;
        public const double OneForth = 1.0;
        public const double OneQuarter = 1.0;
        /// <summary>
        /// Triplet values are truncated decimals, so sums of them drift; compare them with a
        /// tolerance.
        /// </summary>
        public const double OneQuarterTriplet = 0.666;
        public const double ThreeSixteenth = 0.75;
        public const double OneEighth = 0.5;
        public const double OneEighthTriplet = 0.333;
        public const double OneSixteenth = 0.25;
        public const double OneSixteenthTriplet = 0.166;
        public const double OneThirtySecond = 0.125;
        public const double OneSixtyForth = 0.0625;
    }
}
