/*
 * Upgrade step to schema version 16: indexes Song by LastAnalyzedUtc. It depends on that column,
 * which step 13 adds, so it must stay ordered after that step.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version16AddSongLastAnalyzedIndex : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 16; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "CREATE INDEX idx_Song_LastAnalyzedUtc ON Song(LastAnalyzedUtc)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }
        }
    }
}
