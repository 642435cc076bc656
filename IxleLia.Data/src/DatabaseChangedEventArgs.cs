/*
 * Event data pairing a DatabaseChangeType with the affected entity object; both values are set
 * once in the constructor and are read-only afterwards.
 */
using System;

namespace IxleLia.Data
{
    public class DatabaseChangedEventArgs : EventArgs
    {
        public DatabaseChangedEventArgs(DatabaseChangeType changeType, object entity)
        {
            ChangeType = changeType;
            Entity = entity;
        }

        public DatabaseChangeType ChangeType { get; private set; }
        public object Entity { get; private set; }
    }
}
