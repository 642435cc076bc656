namespace IxleLia.Services
{
    /// <summary>
    /// The members run from no update, to an optional one, to a required one.
    /// </summary>
    public enum UpdateAvailability
    {
        NoneAvailable,
        Available,
        Required
    }
}
