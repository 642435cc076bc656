/*
 * SQL CE provider that builds an exclusive-file-mode connection from the application's configured
 * connection string.
 */
using System.Data.Common;
using System.Data.SqlServerCe;

namespace IxleLia.Data
{
    public class SqlCeDatabaseConnectionProvider : IDatabaseConnectionProvider
    {
        public string ConnectionString
        {
            get
            {
                return ApplicationPaths.SQLCEConnectionString;
            }
        }

        public string GetExclusiveModeConnectionString()
        {
            // The builder parses the base string and overrides only FileMode, keeping all other
            // settings.
            string fileModeConnectionString = new SqlCeConnectionStringBuilder(ConnectionString)
            {
                FileMode = "Exclusive"
            }.ToString();

            return fileModeConnectionString;
        }

        public DbConnection GetExclusiveModeConnection()
        {
            string exclusiveModeConnectionString = GetExclusiveModeConnectionString();
            // Returned unopened; the caller must open and dispose it, as UpgradeDatabase does in
            // its using block.
            var connection = new SqlCeConnection(exclusiveModeConnectionString);
            return connection;
        }
    }
}
