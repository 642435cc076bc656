namespace LANRAVAN.Music.Enums
{
    /// <summary>
    /// GetRoman in Degree maps each of these to a Roman numeral casing and suffix.
    /// </summary>
    public enum TriadType
    {
        Major,
        Minor,
        Augmented,
        Diminished
    }
}
