namespace IxleLia.Services
{
    /// <summary>
    /// This empty marker is the signal for the services to log the end of the session, dispose
    /// their clients and unload the player.
    /// </summary>
    class ApplicationShuttingDownMessage
    {
    }
}
