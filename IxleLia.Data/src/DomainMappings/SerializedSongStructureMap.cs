/*
 * Maps the serialized song structure to its own table, keyed by an application-assigned song id.
 * Data is stored as large text through the StringClob type.
 */
using FluentNHibernate.Mapping;

namespace IxleLia.Data.DomainMappings
{
	public class SerializedSongStructureMap : ClassMap<SerializedSongStructure>
	{
		public SerializedSongStructureMap()
		{
			this.Id(s => s.SongId).GeneratedBy.Assigned();
			this.Table(nameof(SerializedSongStructure));
			this.Map(s => s.Data, "Data").CustomType("StringClob");
		}
	}
}
