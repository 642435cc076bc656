namespace LANRAVAN.Infrastructure.Settings
{
    /// <summary>
    /// Where feedback reports are posted, and the folder that keeps the unsent ones between runs.
    /// </summary>
    public interface IAppSettings
    {
        string PostFeedbackUrl { get; }

        string OfflineRequestCachePath { get; }
    }
}
