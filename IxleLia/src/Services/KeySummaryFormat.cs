namespace IxleLia.Services
{
    /// <summary>
    /// A separate type from IxleLia.Data.KeyFormat, which ISettingsProvider uses.
    /// </summary>
    public enum KeySummaryFormat
    {
        Camelot,
        Sharps,
        Flats
    }
}
