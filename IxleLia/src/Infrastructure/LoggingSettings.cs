/*
 * What the logging library's LoggingModule asks the program for: the user's VIP code, where
 * unsent feedback is kept and where it is posted, and the product name and version that every
 * report carries. The values come from the program's settings and paths.
 */
using IxleLia.Data;
using IxleLia.Services;
using LANRAVAN.Infrastructure.Settings;

namespace IxleLia.Infrastructure
{
    public class UserSettings : IUserSettings
    {
        private readonly ISettingsProvider _settingsProvider;

        public UserSettings(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public string VIPCode => _settingsProvider.VIPCode;
    }

    public class AppSettings : IAppSettings
    {
        public string OfflineRequestCachePath => ApplicationPaths.GetDataDirectoryPath("OfflineEvents/Feedback");

        public string PostFeedbackUrl => Properties.Settings.Default.FeedbackServiceUrl;
    }

    public class IxleLiaApplicationInfo : ApplicationInfo
    {
        public override string ApplicationVersion => ApplicationHelpers.GetApplicationVersion().ToString();

        public override string ProductName => ApplicationHelpers.GetProductName();

        public override string Platform => ApplicationHelpers.GetPlatform();
    }
}
