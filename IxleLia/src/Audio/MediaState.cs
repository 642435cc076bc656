/*
 * Playback state of media: either stopped or playing.
 */
using System.Windows;

namespace IxleLia.Audio
{
    public enum MediaState
    {
        Stopped,
        Playing
    }
}
