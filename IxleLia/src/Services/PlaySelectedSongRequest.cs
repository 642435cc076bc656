/*
 * Message type with no data, requesting playback of the selected song.
 */
namespace IxleLia.Services
{
  public class PlaySelectedSongRequest
  {
  }
}
