/*
 * Maps a collection to the Collection table. Its Songs side is the inverse end of the membership
 * rows keyed by CollectionID, and those rows are cascaded and orphan-deleted together with the
 * collection.
 */
using System;
using FluentNHibernate.Mapping;

namespace IxleLia.Data.DomainMappings
{
	public class CollectionMap : ClassMap<Collection>
	{
		public CollectionMap()
		{
			// Comb GUIDs are generated on save. An Id equal to Guid.Empty marks the entity as new,
			// so it is inserted rather than updated.
			this.Id(c => c.Id).GeneratedBy.GuidComb().UnsavedValue(Guid.Empty);
			this.Map(c => c.ThirdPartyId);
			this.Table("Collection");
			this.Map(c => c.Name).Length(Collection.MaxNameLength);
			// This default only reaches schema that is generated from this mapping.
			this.Map(c => c.Sequence).Default("-1");
			// The LibraryTypes value is stored in the LibraryTypeId column.
			this.Map(c => c.LibraryType, "LibraryTypeId").CustomType<LibraryTypes>();
			this.Map(c => c.IsLibrary);
			
			// Inverse means the membership rows write CollectionID themselves. AllDeleteOrphan
			// deletes a membership row once it is removed from this collection.
			this.HasMany(c => c.Songs).Inverse()
				.KeyColumn("CollectionID")
				.Cascade.AllDeleteOrphan().ForeignKeyCascadeOnDelete()
				.ForeignKeyConstraintName("FK_SongCollectionMembership_Collection");
		}
	}
}
