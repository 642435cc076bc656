using System.Collections.Generic;

namespace LANRAVAN.Infrastructure.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Text before the first <paramref name="separator"/>; the whole text when it has none.
        /// </summary>
        public static string Before(this string value, char separator)
        {
            var index = value.IndexOf(separator);
            return index < 0 ? value : value.Substring(0, index);
        }

        /// <summary>
        /// Text after the first <paramref name="separator"/>; empty when it has none.
        /// </summary>
        public static string After(this string value, char separator)
        {
            var index = value.IndexOf(separator);
            return index < 0 ? string.Empty : value.Substring(index + 1);
        }

        public static string Join(this IEnumerable<string> values, string separator)
        {
            return string.Join(separator, values);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
