/*
 * A song row is being updated in the database.
 */
using System;

namespace IxleLia.Services
{
    public class SongUpdatingMessage
    {
        public Guid SongId { get; set; }
        public string FilePath { get; set; }
    }
}
