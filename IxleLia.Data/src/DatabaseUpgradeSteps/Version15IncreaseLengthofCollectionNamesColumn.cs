/*
 * Upgrade step to schema version 15: widens Collection.Name to nvarchar(100) in a single
 * transaction. It runs only for databases whose stored version is below 15, after which
 * DatabaseUpgrader records 15.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version15IncreaseLengthofCollectionNamesColumn : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 15; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "ALTER TABLE Collection ALTER COLUMN Name nvarchar(100)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }
        }
    }
}
