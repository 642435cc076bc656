/*
 * Maps the library type lookup to its table, with an Id the application assigns instead of one
 * that is generated, and a Name column.
 */
using FluentNHibernate.Mapping;

namespace IxleLia.Data.DomainMappings
{
	public class LibraryTypeMap : ClassMap<LibraryType>
	{
		public LibraryTypeMap()
		{
			this.Table(nameof(LibraryType));
			
			this.Id(c => c.Id).GeneratedBy.Assigned();
			this.Map(c => c.Name);
		}
	}
}
