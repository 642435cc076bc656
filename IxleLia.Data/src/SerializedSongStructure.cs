/*
 * Holds one serialized song structure as a text blob keyed by the song's id.
 */
using System;

namespace IxleLia.Data
{
    /// <summary>
    /// A container for serialized song data as stored in our database, 
    /// e.g. a list of readyToMixTimes, subsongs, or segment times.
    /// </summary>
    public class SerializedSongStructure
    {        
        public virtual Guid SongId { get; set; }
        public virtual string Data { get; set; }
    }
}
