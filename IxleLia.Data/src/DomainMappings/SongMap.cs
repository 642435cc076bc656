/*
 * Maps a song to the Song table with column lengths, indexes, custom key storage and two inverse
 * child collections. Memberships and segments are saved, deleted and orphan-removed through
 * cascades from the song. Both child collections rely on the child rows setting SongID themselves.
 * Camelot keys go through CamelotKeyUserType as short strings.
 */
using System;
using FluentNHibernate.Mapping;
using IxleLia.Data.UserTypes;

namespace IxleLia.Data.DomainMappings
{
	public class SongMap : ClassMap<Song>
	{
		public SongMap()
		{
			// UPDATE statements include only the columns that changed. Editing a tag therefore
			// does not rewrite the Artwork blob.
			this.DynamicUpdate();
			
			// Guid.Empty marks a song as unsaved; a comb GUID is assigned when it is saved.
			this.Id(s => s.ID).GeneratedBy.GuidComb().UnsavedValue(Guid.Empty);
			this.Table("Song");
			// The backticks make NHibernate quote the column name in the dialect's own style.
			// NHibernate reads and writes the _file field directly, bypassing the property.
			this.Map(s => s.File).Length(900).Column("`File`").Access.CamelCaseField(Prefix.Underscore);
			// A length of 32 fits the stored hash text. The index name only appears in schema
			// generated from this mapping.
			this.Map(s => s.FilePathHash).Length(32).Index("idx_Song_FilePathHash");
			this.Map(s => s.ArtistName).Length(500);
			this.Map(s => s.SongName).Length(500);
			this.Map(s => s.Comment).Length(4000);
			this.Map(s => s.Tempo);
			this.Map(s => s.OverallVolume);
			this.Map(s => s.OverallEnergy);
			this.Map(s => s.EnergySegmentsCount);
			this.Map(s => s.StandardPitch);
			this.Map(s => s.KeyResultSummary);
			this.Map(s => s.DateAdded);
			this.Map(s => s.ClippedPeaksCount);
			// Artwork is a nullable binary blob with a declared length of 1,048,576 bytes, which
			// is 1 MiB.
			this.Map(s => s.Artwork).CustomType("BinaryBlob").Length(1048576).Nullable();
			this.Map(s => s.LastAnalyzedUtc).Index("idx_Song_LastAnalyzedUtc");
			this.Map(s => s.Genre).Length(500);
			this.Map(s => s.Album).Length(500);
			this.Map(s => s.Grouping).Length(500);
			this.Map(s => s.Year);
			// The key is stored as text of at most 4 characters through the custom user type; null
			// stays null.
			this.Map(s => s.MainKey).Length(4).Nullable().CustomType<CamelotKeyUserType>();
			this.Map(s => s.MainKeyConfidence);
			this.Map(s => s.SecondKey).Length(4).Nullable().CustomType<CamelotKeyUserType>();
			this.Map(s => s.SecondKeyConfidence);
			this.Map(s => s.IsAnalyzed);
			
			// Removing a membership from this collection deletes its row. Deleting the song
			// cascades to all of its memberships.
			this.HasMany(c => c.CollectionMemberships).KeyColumn("SongID")
				.Inverse()
				.Cascade.AllDeleteOrphan().ForeignKeyCascadeOnDelete()
				.ForeignKeyConstraintName("FK_SongCollectionMembership_Song");
			
			// Segments follow the same rules as memberships: inverse on SongID, cascaded, and
			// deleted as orphans.
			this.HasMany(s => s.Segments).KeyColumn("SongID")
				.Inverse()
				.Cascade.AllDeleteOrphan().ForeignKeyCascadeOnDelete()
				.ForeignKeyConstraintName("FK_SongSegment_Song");
		}
	}
}
