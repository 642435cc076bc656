/*
 * Stand-in for the native MP3 source filter (which cannot be had here): a file source that reads
 * MP3 files only, decoded by the DirectShowLib stand-in's file source. The three options are kept
 * as set; that decoder has no such settings.
 */
using DirectShowLib.Managed;

namespace IxleLia.Audio
{
    internal interface IMP3Source
    {
        bool MP3DecodeVBRTagFrame { get; set; }
        bool MP3KeepPadding { get; set; }
        bool DecodeAllStreams { get; set; }
    }

    internal class MP3SourceFilter : AudioFileSource, IMP3Source
    {
        public MP3SourceFilter() : base("MP3 Source", AudioFileFormats.Mp3)
        {
        }

        public bool MP3DecodeVBRTagFrame { get; set; }

        public bool MP3KeepPadding { get; set; }

        public bool DecodeAllStreams { get; set; }
    }
}
