/*
 * Upgrade step to schema version 24: adds Song.ClippedPeaksCount as a non-null int in one
 * transaction, with a default of 0 that fills the column for every song already stored.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version24AddSongClippedPeaksCount : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 24; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql =
                @"ALTER TABLE Song ADD COLUMN ClippedPeaksCount int NOT NULL Default(0)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }
        }
    }
}
