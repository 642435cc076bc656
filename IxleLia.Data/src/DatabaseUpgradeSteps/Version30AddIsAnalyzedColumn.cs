/*
 * Upgrade step to schema version 30: adds Song.IsAnalyzed and, in the same transaction, sets it
 * for songs that already have a key.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version30AddIsAnalyzedColumn : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 30; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql =
                @"ALTER TABLE Song ADD COLUMN IsAnalyzed bit Default(0)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                MigrateSongsWithKeyToAnalyzed(connection);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Runs on whatever transaction the caller has open; PerformStep calls it after adding the
        /// column so the update and the column commit together.
        /// </summary>
        public void MigrateSongsWithKeyToAnalyzed(DbConnection connection)
        {
            // A song counts as analyzed only when MainKey is non-null and not the string '0'; for
            // example rows with MainKey NULL or '0' are not touched.
            const string sql = @"update Song set [IsAnalyzed] = 1
                            where MainKey is not null and MainKey <> '0'";

            ExecuteSql(connection, sql);
        }
    }
}
