/*
 * The columns of a collection that the collection lists show and reorder.
 */
using System;
using IxleLia.Data;

namespace IxleLia.Projections
{
    public class CollectionInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int Sequence { get; set; }
        public LibraryTypes LibraryType { get; set; }
    }
}
