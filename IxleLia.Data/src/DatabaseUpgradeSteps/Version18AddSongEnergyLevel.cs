/*
 * Upgrade step to schema version 18: adds a nullable int OverallEnergy column to Song in one
 * transaction, leaving existing songs with NULL until something writes a value.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version18AddSongEnergyLevel : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 18; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "ALTER TABLE Song ADD COLUMN OverallEnergy int NULL";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);
                
                transaction.Commit();
            }
        }
    }
}
