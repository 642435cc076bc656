namespace IxleLia.UI
{
    /// <summary>
    /// Explicit values 0, 1 and 2; None, which is 0, is the default for an unset field.
    /// </summary>
    internal enum ApplicationState
    {
        None = 0,
        Restart = 1,
        Shutdown = 2,
    }
}
