using System;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Message carrying the selected song's ID; null when nothing is selected.
    /// </summary>
    public class SongSelectedMessage
    {
        public Guid? SongId { get; set; }
    }
}
