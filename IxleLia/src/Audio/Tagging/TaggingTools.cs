/*
 * Takes the program's own additions back out of tag values and file names: the key (in any
 * KeyFormat, one key or two joined by "/" or " or "), the tempo and "Energy N" that analysis puts
 * before or after the text, joined by " - ". Retagging cleans first so the values don't pile up,
 * and "Remove keys from file name / tags" uses the same cleaning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using IxleLia.Data;

namespace IxleLia.Audio.Tagging
{
    public static class TaggingTools
    {
        private const string Separator = " - ";

        private static readonly Regex EnergyPattern = new Regex(@"^Energy\s+\d{1,2}$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private static readonly Regex NumberPattern = new Regex(@"^\d{1,3}([.,]\d{1,2})?$", RegexOptions.CultureInvariant);
        private static readonly Regex KeyPairPattern = new Regex(@"^(?<first>[^/]+?)(/| or )(?<second>[^/]+)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private static readonly HashSet<string> KeyNames = BuildKeyNames();

        private static HashSet<string> BuildKeyNames()
        {
            // Every key in every notation that names it as text; the Id3 numbers are left out as
            // they can't be told from other numbers.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { CamelotKey.Unknown.ToString() };
            foreach (var key in CamelotKey.AllKeys)
            {
                foreach (KeyFormat format in Enum.GetValues(typeof(KeyFormat)))
                {
                    if (format == KeyFormat.Id3)
                        continue;

                    names.Add(key.ToString(format, true));
                    names.Add(key.ToString(format));
                }
            }

            return names;
        }

        /// <summary>
        /// The tag value without the key, tempo and energy parts the program added; null stays null.
        /// </summary>
        public static string CleanupTag(string value)
        {
            if (value == null)
                return null;

            return RemoveAdditions(value.Trim());
        }

        /// <summary>
        /// The base name (no folder, no extension) without the key and tempo that renaming added.
        /// Never blank: a name made only of additions is kept as it is.
        /// </summary>
        public static string CleanupFilename(string baseName)
        {
            if (string.IsNullOrWhiteSpace(baseName))
                return baseName;

            var cleaned = RemoveAdditions(baseName.Trim());
            return string.IsNullOrWhiteSpace(cleaned) ? baseName : cleaned;
        }

        public static int? CleanupYear(int? year)
        {
            return year.HasValue && year.Value > 0 ? year : null;
        }

        private static string RemoveAdditions(string value)
        {
            var parts = value.Split(new[] { Separator }, StringSplitOptions.None).ToList();

            // Additions stand at either end, so a run of added parts is taken off the front and
            // off the back; a run counts only if it holds a key or "Energy N", so a title that
            // merely ends in a number keeps it.
            int leading = CountAdditions(parts);
            parts.RemoveRange(0, leading);

            parts.Reverse();
            int trailing = CountAdditions(parts);
            parts.RemoveRange(0, trailing);
            parts.Reverse();

            return string.Join(Separator, parts).Trim();
        }

        private static int CountAdditions(IList<string> parts)
        {
            int count = 0;
            bool hasMarker = false;
            int lastMarked = 0;
            while (count < parts.Count)
            {
                var part = parts[count].Trim();
                if (IsKey(part) || IsEnergy(part))
                {
                    hasMarker = true;
                }
                else if (!IsNumber(part))
                {
                    break;
                }

                count++;
                if (hasMarker)
                    lastMarked = count;
            }

            return hasMarker ? lastMarked : 0;
        }

        private static bool IsKey(string part)
        {
            if (part.Length == 0)
                return false;

            if (KeyNames.Contains(part))
                return true;

            var pair = KeyPairPattern.Match(part);
            return pair.Success && KeyNames.Contains(pair.Groups["first"].Value.Trim()) && KeyNames.Contains(pair.Groups["second"].Value.Trim());
        }

        private static bool IsEnergy(string part)
        {
            return EnergyPattern.IsMatch(part);
        }

        private static bool IsNumber(string part)
        {
            return NumberPattern.IsMatch(part);
        }
    }
}
