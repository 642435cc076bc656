/*
 * Upgrade step to schema version 28: adds a nullable IsLibrary bit column to Collection, commits
 * it, then inserts the four root library collections.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version28AddLibraryDefaultCollections : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 28; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql =
                @"ALTER TABLE Collection ADD COLUMN IsLibrary bit";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }

            // Runs after the commit because the seeder begins its own transaction and its INSERT
            // names IsLibrary, which must already exist.
            DatabaseSeeder.SeedRootLibraryCollections(connection);
        }
    }
}
