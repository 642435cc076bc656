/*
 * Maps the schema version entity, using its Version value as an application-assigned id and adding
 * no other columns.
 */
using System;
using FluentNHibernate.Mapping;

namespace IxleLia.Data.Mappings
{
	public class SchemaVersionMap : ClassMap<SchemaVersion>
	{
		public SchemaVersionMap()
		{
			this.Id(s => s.Version).GeneratedBy.Assigned();
		}
	}
}
