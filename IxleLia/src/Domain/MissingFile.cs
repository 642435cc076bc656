/*
 * A song whose file was not found where the library expects it, and the message to publish
 * once the file is found again.
 */
using System;

namespace IxleLia.Domain
{
    public class MissingFile
    {
        public Guid SongId { get; set; }
        public string SongName { get; set; }
        public string FileName { get; set; }
        public object MessageToPublishWhenFound { get; set; }

        /// <summary>
        /// Two entries for the same song and file are the same missing file, so a file reported
        /// twice is listed once.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MissingFile other && SongId == other.SongId && string.Equals(FileName, other.FileName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return SongId.GetHashCode() ^ (FileName == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(FileName));
        }
    }
}
