/*
 * What the Serato writers share: the frame header that M4A and Vorbis values carry in front of
 * the data (the MIME type, an empty file name and the frame's name, each ending in a zero byte:
 * 42 bytes for the markers), the colour given to written cues, and each segment's cue position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxleLia.Data;

namespace IxleLia.Audio.Serato
{
    internal static class SeratoMarkerFormat
    {
        public const uint CueColor = 0xCC0000;

        public static byte[] FrameHeader(string frameName)
        {
            return Encoding.ASCII.GetBytes("application/octet-stream\0\0" + frameName + "\0");
        }

        public static int PositionOf(SongEnergySegment segment)
        {
            return (int)Math.Round(segment.StartTime.TotalMilliseconds);
        }

        /// <summary>
        /// True when the positions of the cues already there are not those of the segments.
        /// </summary>
        public static bool DiffersFrom(IEnumerable<int> existingPositions, IList<SongEnergySegment> segments)
        {
            return !existingPositions.SequenceEqual(segments.Select(PositionOf));
        }
    }
}
