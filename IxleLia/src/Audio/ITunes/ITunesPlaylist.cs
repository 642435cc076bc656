using System;
using System.Collections.Generic;

namespace IxleLia.Audio.ITunes
{
    /// <summary>
    /// A playlist as the iTunes library file lists it: its iTunes id, name and track ids, and the
    /// file it was read from. Id is the library collection it is imported into.
    /// </summary>
    public class ITunesPlaylist
    {
        public int ITunesPlaylistId { get; set; }

        public string Name { get; set; }

        public int ItemsCount { get; set; }

        public IEnumerable<int> TrackIds { get; set; }

        public string FilePath { get; set; }

        public Guid Id { get; set; }
    }
}
