/*
 * Maps each library type to the fixed id of its root collection, and also serves as a persisted
 * record with an id and a name.
 */
using System;
using System.Collections.Generic;

namespace IxleLia.Data
{
    public class LibraryType
    {
        public static readonly Guid IxleLiaDefaultCollectionId = new Guid("ced1a87f-a5ae-42f6-8724-8dcbb903e03e"),
            TraktorDefaultCollectionId = new Guid("8f8efb7d-6614-4471-a962-ae8b178bf287"),
            ITunesDefaultCollectionId = new Guid("e47d9e0d-9c95-416e-ad9f-aff1edba148f"),
            SeratoDefaultCollectionId = new Guid("9e3bc569-fba9-4be3-be07-a58aa9c9db7d");

        public static Guid GetLibraryId(LibraryTypes libraryType)
        {
            return _libraryRootCollectionIds[libraryType];
        }

        /// <summary>
        /// The dictionary is built anew on each access; GetLibraryId throws KeyNotFoundException
        /// for any LibraryTypes value not listed here.
        /// </summary>
        private static Dictionary<LibraryTypes, Guid> _libraryRootCollectionIds => new Dictionary<LibraryTypes, Guid>()
        {
            {LibraryTypes.IxleLia, IxleLiaDefaultCollectionId},
            {LibraryTypes.Traktor, TraktorDefaultCollectionId},
            {LibraryTypes.ITunes, ITunesDefaultCollectionId},
            {LibraryTypes.Serato, SeratoDefaultCollectionId}
        };
           
        
        /// <summary>
        /// Members are virtual so NHibernate can proxy the entity.
        /// </summary>
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }

    }
}
