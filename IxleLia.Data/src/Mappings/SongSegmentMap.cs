/*
 * Maps a song segment to its table with a comb-GUID id and a many-to-one link to its song. It adds
 * non-null timing, confidence and volume columns, and a key stored as text.
 */
using System;
using System.Linq;
using FluentNHibernate.Mapping;
using IxleLia.Data.UserTypes;

namespace IxleLia.Data.Mappings
{
	public class SongSegmentMap : ClassMap<SongSegment>
	{
		public SongSegmentMap()
		{
			this.Table("SongSegment");
			// No UnsavedValue is set, so NHibernate's default unsaved check for Guid ids applies.
			this.Id(s => s.SongSegmentID).GeneratedBy.GuidComb();

			// The segment owns the SongID foreign key, which matches the inverse Segments
			// collection on the song mapping.
			this.References(s => s.Song).Column("SongID").Index("idx_SongSegment_SongID");
			
			this.Map(s => s.StartTime).Not.Nullable();
			this.Map(s => s.EndTime).Not.Nullable();
			
			this.Map(s => s.KeyConfidence).Not.Nullable();
			this.Map(s => s.Volume).Not.Nullable();
			this.Map(s => s.IsSingleNote);
			
			// Holds at most 4 characters, converted to and from CamelotKey by the user type.
			this.Map(s => s.KeyResult).Length(4).Nullable().CustomType<CamelotKeyUserType>();
		}
	}
}
