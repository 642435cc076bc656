/*
 * Represents a named collection of song memberships. The constructor starts an empty membership
 * list that AddSong appends to, and the Name setter caps stored names at MaxNameLength characters.
 */
using System;
using System.Collections.Generic;

namespace IxleLia.Data
{
    public class Collection
    {
        private string _name;

        public static readonly int MaxNameLength = 100;

        public Collection()
        {
            Songs = new List<SongCollectionMembership>();
        }

        public virtual Guid Id { get; set; }

        public virtual Guid ThirdPartyId { get; set; }

        public virtual string Name
        {
            get { return _name; }
            set
            {
                // A null value makes this comparison false, so null is stored unchanged; a
                // 150-character name keeps only its first 100 characters.
                if (value?.Length > MaxNameLength)
                {
                    _name = value.Substring(0, MaxNameLength);
                }
                else
                {
                    _name = value;
                }
            }
        }

        public virtual int Sequence { get; set; }

        public virtual LibraryTypes LibraryType { get; set; }

        public virtual bool IsLibrary { get; set; }

        public virtual IList<SongCollectionMembership> Songs { get; protected set; }

        /// <summary>
        /// Each call adds a new membership linking this collection to the song, without checking
        /// for duplicates.
        /// </summary>
        public virtual void AddSong(Song song)
        {
            Songs.Add(new SongCollectionMembership
            {
                Collection = this,
                Song = song
            });
        }
    }
}
