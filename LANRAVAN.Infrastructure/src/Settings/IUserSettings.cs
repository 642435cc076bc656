namespace LANRAVAN.Infrastructure.Settings
{
    /// <summary>
    /// The user's settings that the feedback reports carry.
    /// </summary>
    public interface IUserSettings
    {
        string VIPCode { get; }
    }
}
