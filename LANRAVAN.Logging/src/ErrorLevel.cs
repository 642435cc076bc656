/*
 * Severity levels shared by Logger and ILogger; Logger maps each one to the Sentry level of the
 * same name.
 */
namespace LANRAVAN.Logging
{
    public enum ErrorLevel
    {
        Fatal,
        Error,
        Warning,
        Info,
        Debug
    }
}
