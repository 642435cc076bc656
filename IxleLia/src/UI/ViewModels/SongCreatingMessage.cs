using IxleLia.Data;
using System;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Message carrying a song's ID, file path and data while that song is being created.
    /// </summary>
    class SongCreatingMessage
    {
        public Guid SongId { get; set; }
        public string FilePath { get; set; }
        public Song Song { get; set; }
    }
}
