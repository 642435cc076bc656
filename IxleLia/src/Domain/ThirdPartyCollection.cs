/*
 * A playlist, or the library root, as read from a third-party DJ library. Id is the
 * collection's id in that library and is stored as the ThirdPartyId of the database collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Data;

namespace IxleLia.Domain
{
    public class ThirdPartyCollection
    {
        public ThirdPartyCollection()
        {
            Tracks = new List<Track>();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsRootCollection { get; set; }
        public IEnumerable<Track> Tracks { get; set; }

        /// <summary>
        /// Keeps only the tracks whose file path is in the set.
        /// </summary>
        public void RemoveTracksNotIn(ISet<string> filePaths)
        {
            Tracks = Tracks.Where(t => filePaths.Contains(t.FilePath)).ToList();
        }

        /// <summary>
        /// A new database collection for this one; its own Id is generated when it is inserted.
        /// The root collection stands for the whole library.
        /// </summary>
        public Collection ToCollection()
        {
            return new Collection
            {
                ThirdPartyId = Id,
                Name = Name,
                IsLibrary = IsRootCollection
            };
        }

        public bool HasSameValuesAs(Collection collection)
        {
            return collection.ThirdPartyId == Id && collection.Name == Name;
        }

        /// <summary>
        /// Copies the values that can change in the third-party library onto the database
        /// collection.
        /// </summary>
        public void Update(Collection collection)
        {
            collection.Name = Name;
        }
    }
}
