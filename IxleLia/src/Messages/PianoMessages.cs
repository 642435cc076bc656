/*
 * Messages between the piano keyboard, its view and the audio player. Key is the composite key
 * name of a piano key.
 */
namespace IxleLia.Messages
{
    public class DepressKeyMessage
    {
        public string Key { get; set; }
    }

    public class ReleaseKeyMessage
    {
        public string Key { get; set; }
    }

    public class FocusPianoRequestedMessage
    {
    }

    public class LoadNextSongInPianoMessage
    {
    }

    public class LoadPreviousSongInPianoMessage
    {
    }

    public class TogglePlayMessage
    {
        public bool FocusAudioPlayer { get; set; }
    }

    public class TrackOpenedInAudioPlayerMessage
    {
    }
}
