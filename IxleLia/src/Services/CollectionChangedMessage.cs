/*
 * A song joined, left or changed within a collection in the database.
 */
using System;

namespace IxleLia.Data
{
    public class CollectionChangedMessage
    {
        public Guid CollectionId { get; set; }
        public Guid SongId { get; set; }
    }
}
