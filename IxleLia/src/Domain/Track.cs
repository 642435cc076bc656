/*
 * A track listed by a third-party DJ library, identified by its file path.
 */
using System;

namespace IxleLia.Domain
{
    public class Track
    {
        public string FilePath { get; set; }

        /// <summary>
        /// True for the demo tracks the DJ software installs with itself.
        /// </summary>
        public bool IsBundledWithApp { get; set; }

        /// <summary>
        /// Tracks read from different lists of the library are the same track when their file
        /// paths match, ignoring case as Windows paths do.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Track other && string.Equals(FilePath, other.FilePath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return FilePath == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(FilePath);
        }
    }
}
