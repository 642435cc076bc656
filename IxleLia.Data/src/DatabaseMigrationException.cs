/*
 * Raised by DatabaseMigrator when the database's schema version cannot be checked or brought up to
 * date. Its message is written for the user.
 */
using System;

namespace IxleLia.Data
{
    public class DatabaseMigrationException : DatabaseUpgradeException
    {
        public DatabaseMigrationException(string message)
            : base(message)
        {
        }

        public DatabaseMigrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
