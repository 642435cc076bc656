/*
 * Exception raised by DatabaseUpgrader when the database file cannot be opened because another
 * process holds it, carrying a message meant for the user; the protected constructor supports
 * standard runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace IxleLia.Data
{
    public class DatabaseUpgradeException : Exception
    {
        public DatabaseUpgradeException()
        {
        }

        public DatabaseUpgradeException(string message)
            : base(message)
        {
        }

        public DatabaseUpgradeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DatabaseUpgradeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
