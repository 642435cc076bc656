/*
 * Upgrade step to schema version 14: widens Song.Comment to nvarchar(4000) in its own transaction.
 * DatabaseUpgrader runs it only when the stored version is below 14, then records 14.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version14IncreaseLengthOfSongCommentsColumn : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 14; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "ALTER TABLE Song ALTER COLUMN Comment nvarchar(4000)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }
        }
    }
}
