/*
 * The second log sink that Logger calls with the same message, level and extra data it sends to
 * Sentry.
 */
namespace LANRAVAN.Logging
{
    public interface ILogger
    {
        void Log(string message, ErrorLevel errorLevel, object data = null);
    }
}
