/*
 * Message asking to play the song after the current file or ID.
 */
using System;

namespace IxleLia.Services
{
  internal class PlayNextSongRequest
  {
    public string CurrentFileName { get; set; }
    public Guid? CurrentSongId { get; set; }
  }
}
