/*
 * Builds connection strings for the app's SQLite database file and creates connections from them.
 */
using System.Data.SQLite;

namespace IxleLia.Data
{
    public class SqliteConnectionProvider
    {
        public string ConnectionString => BuildConnectionString(ApplicationPaths.LANRAVANDatabaseLocation);

        public string BuildConnectionString(string dbFilePath)
        {
            // BinaryGUID false stores GUIDs as text, and ForeignKeys turns on foreign key
            // enforcement for each connection.
            var connectionString = new SQLiteConnectionStringBuilder {
                DataSource = dbFilePath,
                BinaryGUID = false,
                ForeignKeys=true
            };
            return connectionString.ToString();
        }

        public SQLiteConnection CreateConnection()
        {
            // The connection is returned unopened; the caller opens and disposes it.
            return new SQLiteConnection(ConnectionString);
        }
    }
}
