namespace LANRAVAN.Music.BasicEntities
{
    /// <summary>
    /// Coarse mode classification that has only two values.
    /// </summary>
    public enum MajorMinorApproximations
    {
        Minor,
        Major
    }
}
