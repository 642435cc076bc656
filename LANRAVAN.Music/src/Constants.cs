namespace LANRAVAN.Music
{
    public static class Constants
    {
        /// <summary>
        /// Tolerance for comparing beat lengths stored as doubles.
        /// </summary>
        public const double DoubleComparisonTolerance = 5e-6;
        public const int PreviewVelocity = 119;
    }
}
