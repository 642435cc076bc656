/*
 * Message asking to play the song before the current file or ID.
 */
using System;

namespace IxleLia.Services
{
  internal class PlayPreviousSongRequest
  {
    public string CurrentFileName { get; set; }
    public Guid? CurrentSongId { get; set; }
  }
}
