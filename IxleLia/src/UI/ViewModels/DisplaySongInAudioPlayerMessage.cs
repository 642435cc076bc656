/*
 * Asks the audio player to show a song: by id for an analysed song, by file path otherwise
 * (SongID is then empty), with the reason deciding whether playback starts.
 */
using System;

namespace IxleLia.UI.ViewModels
{
    public class DisplaySongInAudioPlayerMessage
    {
        public Guid SongID { get; set; }
        public string FilePath { get; set; }
        public DisplaySongReason Reason { get; set; }
    }
}
