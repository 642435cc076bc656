/*
 * The energy segments of freshly analysed songs, kept in memory by song id so the player can
 * show them before the song is read back from the database.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using IxleLia.Data;

namespace IxleLia.Services
{
    internal class SongEnergySegmentCache : ISongEnergySegmentCache, IService
    {
        private readonly ConcurrentDictionary<Guid, IList<SongEnergySegment>> _segments = new ConcurrentDictionary<Guid, IList<SongEnergySegment>>();

        public void Add(Guid songId, IList<SongEnergySegment> energySegments)
        {
            _segments[songId] = energySegments;
        }

        public IList<SongEnergySegment> GetSegments(Guid songId)
        {
            return _segments.TryGetValue(songId, out var segments) ? segments : null;
        }
    }
}
