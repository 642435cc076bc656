/*
 * Extension methods on TriadType that give each triad a sign, compare two triads by that sign, and
 * map each of the four named qualities to a short or full display name.
 */
using System;

namespace LANRAVAN.Music.Enums
{
    public static class TriadTypeExtensions
    {
        /// <summary>
        /// Only the signs are compared, so Minor matches Diminished and Major matches Augmented,
        /// while Major against Minor gives false.
        /// </summary>
        public static bool SignCoincides(this TriadType triadType, TriadType other) => GetSign(triadType) == GetSign(other);

        /// <summary>
        /// Minor and diminished count as -1, major and augmented as +1, so SignCoincides tells
        /// whether two triads share a minor-like or major-like quality.
        /// </summary>
        public static int GetSign(this TriadType triadType)
        {
            switch (triadType)
            {
                case TriadType.Minor:
                case TriadType.Diminished:
                    return -1;
                // Every value other than Minor and Diminished counts as +1, including a value the
                // enum does not name.
                default:
                    return 1;
            }
        }

        public static string AbbreviatedName(this TriadType triadType)
        {
            switch (triadType)
            {
                case TriadType.Major: return "maj";
                case TriadType.Minor: return "min";
                case TriadType.Augmented: return "aug";
                case TriadType.Diminished: return "dim5";
                // Values outside the four named qualities throw here instead of returning a name.
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public static string Name(this TriadType triadType)
        {
            switch (triadType)
            {
                case TriadType.Major: return "Major";
                case TriadType.Minor: return "Minor";
                case TriadType.Augmented: return "Augmented";
                case TriadType.Diminished: return "Diminished";
                default: throw new ArgumentOutOfRangeException();
            }
        }
    }
}
