namespace LANRAVAN.Music.Enums
{
    /// <summary>
    /// Swing types defining swings of straight 1/8's and 1/16's
    /// </summary>
    /// <remarks>Zero is usually useful for uninitialized members, so will only use integers starting from 1.</remarks>
    public enum SwingTypes
    {
        /// <summary>
        /// Swing applied to straight eighth notes.
        /// </summary>
        Classic8 = 1,
        Classic16 = 2
    }
}
