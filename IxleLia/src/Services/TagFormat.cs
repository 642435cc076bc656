namespace IxleLia.Services
{
    /// <summary>
    /// Position of the written data relative to the artist, title or comments fields.
    /// </summary>
    public enum TagFormat
    {
        BeforeArtist,
        BeforeTitle,
        AfterTitle,
        BeforeComments,
        OverwriteComments
    }
}
