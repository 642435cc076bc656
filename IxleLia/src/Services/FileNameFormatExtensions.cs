/*
 * How a file-name format is named in analytics: its parts in order, e.g. "Key - Tempo - Name".
 */
namespace IxleLia.Services
{
    public static class FileNameFormatExtensions
    {
        public static string ToAnalyticsFriendlyString(this FileNameFormat format)
        {
            return format.ToString().Replace("_", " - ");
        }
    }
}
