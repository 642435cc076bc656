using IxleLia.Data;
using System;
using System.Collections.Generic;

namespace IxleLia.Services
{
    /// <summary>
    /// Keyed by song id; holds a list of energy segments for each song.
    /// </summary>
    public interface ISongEnergySegmentCache
    {
        void Add(Guid songId, IList<SongEnergySegment> energySegments);
        IList<SongEnergySegment> GetSegments(Guid songId);
    }
}
