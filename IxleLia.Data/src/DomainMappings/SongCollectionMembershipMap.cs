/*
 * Maps the join entity linking one song to one collection. It uses a comb-GUID id, where an empty
 * GUID means unsaved, and two many-to-one references held in the SongID and CollectionID columns.
 */
using System;
using FluentNHibernate.Mapping;

namespace IxleLia.Data.DomainMappings
{
	public class SongCollectionMembershipMap : ClassMap<SongCollectionMembership>
	{
		public SongCollectionMembershipMap()
		{
			this.Table("SongCollectionMembership");
			this.Id(m => m.ID).GeneratedBy.GuidComb().UnsavedValue(Guid.Empty);

			this.References(m => m.Song).Column("SongID");
			this.References(m => m.Collection).Column("CollectionID");
		}
	}
}
