/*
 * Upgrade step to schema version 22: adds Collection.Sequence as a non-null int. The default of -1
 * supplies a value for every existing collection, since a NOT NULL column needs one on a populated
 * table.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version22AddCollectionSequence : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 22; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql =
                @"ALTER TABLE Collection ADD COLUMN Sequence int NOT NULL DEFAULT(-1)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }
        }
    }
}
