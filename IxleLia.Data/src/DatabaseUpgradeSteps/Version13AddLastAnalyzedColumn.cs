/*
 * Upgrade step to schema version 13: adds a non-null LastAnalyzedUtc column to Song, then copies
 * DateAdded into it, both in one transaction.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version13AddLastAnalyzedColumn : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 13; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "ALTER TABLE Song ADD COLUMN LastAnalyzedUtc datetime NOT NULL DEFAULT '01/01/2011'";
            // The constant default exists only so the NOT NULL column can be added to a table that
            // already has rows; this update then replaces it per song.
            const string sql2 = "UPDATE Song SET LastAnalyzedUtc = DateAdded";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);
                ExecuteSql(connection, sql2);

                transaction.Commit();
            }
        }
    }
}
