/*
 * The audio issues found in a set of songs, worded for the Platinum Notes recommendation, e.g.
 * "Found 12 clipped peaks, 2 songs too loud and 1 song too quiet." Counts of 0 are left out.
 */
using System.Collections.Generic;

namespace IxleLia.UI.Views
{
    public class PlatinumNotesIssues
    {
        private readonly int _clippedPeaksTotal;
        private readonly int _songsTooLoudCount;
        private readonly int _songsTooQuietCount;

        public PlatinumNotesIssues(int clippedPeaksTotal, int songsTooLoudCount, int songsTooQuietCount)
        {
            _clippedPeaksTotal = clippedPeaksTotal;
            _songsTooLoudCount = songsTooLoudCount;
            _songsTooQuietCount = songsTooQuietCount;
        }

        public string CreateMessage()
        {
            var issues = new List<string>();
            // Counts of zero or below are left out of the message.
            if (_clippedPeaksTotal > 0)
            {
                issues.Add(Count(_clippedPeaksTotal, "clipped peak"));
            }
            if (_songsTooLoudCount > 0)
            {
                issues.Add(Count(_songsTooLoudCount, "song") + " too loud");
            }
            if (_songsTooQuietCount > 0)
            {
                issues.Add(Count(_songsTooQuietCount, "song") + " too quiet");
            }

            // With no issues the result is empty text, not "Found .".
            if (issues.Count == 0)
            {
                return string.Empty;
            }

            // The last issue is joined with " and " and earlier ones with commas. For example,
            // three issues give "A, B and C", two give "A and B", and one gives just "A".
            var last = issues[issues.Count - 1];
            issues.RemoveAt(issues.Count - 1);
            return "Found " + (issues.Count > 0 ? string.Join(", ", issues) + " and " + last : last) + ".";
        }

        private static string Count(int count, string noun)
        {
            // Only a count of exactly 1 stays singular, so 1 gives "1 song" and 3 gives "3 songs".
            return count + " " + noun + (count == 1 ? "" : "s");
        }
    }
}
