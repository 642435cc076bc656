namespace LANRAVAN.Music.Enums
{
    /// <summary>
    /// None means no suspension; the others name the suspended degree.
    /// </summary>
    public enum SuspendedTypes
    {
        None,
        Suspended2,
        Suspended4
    }
}
