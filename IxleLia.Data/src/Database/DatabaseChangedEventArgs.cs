/*
 * Carries what kind of database change happened and the entity object it happened to; both values
 * are fixed when the event arguments are constructed.
 */
using System;

namespace IxleLia.Data.Database
{
	public class DatabaseChangedEventArgs : EventArgs
	{
		public DatabaseChangedEventArgs(DatabaseChangeType changeType, object entity)
		{
			ChangeType = changeType;
			Entity = entity;
		}
		
		public DatabaseChangeType ChangeType { get; }
		public object Entity { get; }
	}
}
