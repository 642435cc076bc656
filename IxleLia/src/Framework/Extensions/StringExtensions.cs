/*
 * String helpers for search and replace under a chosen comparison, replacing the last occurrence,
 * lenient number parsing that falls back to a default or null, enum parsing, joining, and MD5
 * hashing rendered as Base64 or hex.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace IxleLia.Framework.Extensions
{
    internal static class StringExtensions
    {
        /// <summary>
        /// A null value yields a null comparison, which is false.
        /// </summary>
        public static bool Contains(this string value, string searchString, StringComparison comparisonType)
        {
            return (value?.IndexOf(searchString, comparisonType) >= 0);
        }

        /// <summary>
        /// Replaces every match under comparisonType and copies the text between matches: "aXbx"
        /// with "x", "-" and OrdinalIgnoreCase gives "a-b-". The search resumes after each match,
        /// so inserted text is never searched again.
        /// </summary>
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparisonType)
        {
            // An empty oldValue would match at every position without advancing, so the string is
            // returned unchanged.
            if (String.IsNullOrEmpty(oldValue))
            {
                return str;
            }

            var sb = new StringBuilder();

            var previousIndex = 0;
            var index = str.IndexOf(oldValue, comparisonType);
            while (index != -1)
            {
                sb.Append(str.Substring(previousIndex, index - previousIndex));
                sb.Append(newValue);
                index += oldValue.Length;

                previousIndex = index;
                index = str.IndexOf(oldValue, index, comparisonType);
            }
            sb.Append(str.Substring(previousIndex));

            return sb.ToString();
        }

        public static string ReplaceLastOccurrence(this string str, string find, string replace)
        {
            var lastIndex = str.LastIndexOf(find);

            if (lastIndex == -1)
            {
                return str;
            }

            return str.Remove(lastIndex, find.Length).Insert(lastIndex, replace);
        }

        /// <summary>
        /// TryParse sets the out value to 0 on failure, so the default has to be returned
        /// explicitly.
        /// </summary>
        public static int ConvertToInt32OrDefault(this string value, int @default = default(int))
        {
            int intValue = @default;
            if (!Int32.TryParse(value, out intValue))
            {
                return @default;
            }
            return intValue;
        }

        /// <summary>
        /// Blank input and text outside the uint range, such as "-1", both give null.
        /// </summary>
        public static uint? ConvertToNullableUInt32(this string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            uint intValue;
            if (!UInt32.TryParse(value, out intValue))
            {
                return null;
            }

            return intValue;
        }

        public static int? ConvertToNullableInt(this string value)
        {
            if (String.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            int intValue;
            if (!Int32.TryParse(value, out intValue))
            {
                return null;
            }

            return intValue;
        }

        public static TEnum ParseAsEnum<TEnum>(this string value)
        {
            return (TEnum)Enum.Parse(typeof(TEnum), value);
        }

        public static string Join(this IEnumerable<string> values, string separator)
        {
            return String.Join(separator, values);
        }

        /// <summary>
        /// The 16-byte MD5 of the UTF-8 bytes as Base64, always 24 characters.
        /// </summary>
        public static string GetBase64Md5Hash(this string value)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                var md5Hash = md5.ComputeHash(bytes);
                var base64Hash = Convert.ToBase64String(md5Hash);
                return base64Hash;
            }
        }

        /// <summary>
        /// The same hash as 32 uppercase hex digits, with the dashes from BitConverter removed.
        /// </summary>
        public static string GetHexMd5Hash(this string value)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(value);
                var md5Hash = md5.ComputeHash(bytes);
                var hexMd5Hash = BitConverter.ToString(md5Hash).Replace("-", "");
                return hexMd5Hash;
            }
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
