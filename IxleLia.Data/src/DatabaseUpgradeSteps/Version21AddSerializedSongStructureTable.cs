/*
 * Upgrade step to schema version 21: creates SerializedSongStructure, one row per song keyed by
 * SongID with an optional NTEXT Blob, unless INFORMATION_SCHEMA already lists a table of that
 * name.
 */
using System.Data.Common;
using System.Linq;
using Dapper;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version21AddSerializedSongStructureTable : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 21; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql =
                @"CREATE TABLE [SerializedSongStructure] (
	                            SongID UNIQUEIDENTIFIER PRIMARY KEY NOT NULL,
	                            Blob NTEXT NULL
                        );";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                string query = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'SerializedSongStructure'";
                // COUNT(*) always returns one row, so First() is safe; skipping CREATE TABLE when
                // the table exists lets the step succeed on a database that already has it, and
                // the version is still advanced to 21.
                bool tableAlreadyExists = connection.Query<int>(query).First() > 0;
                if (!tableAlreadyExists)
                {
                    ExecuteSql(connection, sql);
                }

                transaction.Commit();
            }
        }
    }
}
