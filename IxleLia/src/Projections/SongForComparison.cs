/*
 * A song's id and file path, filled by the AliasToBean transformer from the columns ID and File.
 */
using System;

namespace IxleLia.Projections
{
    public class SongForComparison
    {
        public Guid ID { get; set; }
        public string File { get; set; }
    }
}
