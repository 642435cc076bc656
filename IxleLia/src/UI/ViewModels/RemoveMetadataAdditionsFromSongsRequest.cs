using System;
using System.Collections.Generic;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Carries the chosen song ids and removal options; both are settable after construction.
    /// </summary>
    internal class RemoveMetadataAdditionsFromSongsRequest
    {
        public IList<Guid> SongIds { get; set; }
        public MetadataAdditionsRemovalOptions Options { get; set; }
    }
}
