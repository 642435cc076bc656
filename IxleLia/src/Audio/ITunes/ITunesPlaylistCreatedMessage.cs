/*
 * A playlist imported from iTunes was created as a collection.
 */
namespace IxleLia.Audio.ITunes
{
    public class ITunesPlaylistCreatedMessage
    {
    }
}
