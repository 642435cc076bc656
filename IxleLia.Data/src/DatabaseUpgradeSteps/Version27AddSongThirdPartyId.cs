/*
 * Upgrade step to schema version 27: adds a nullable uniqueidentifier ThirdPartyId column to
 * Collection in one transaction; existing collections get NULL.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version27AddSongThirdPartyId : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 27; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql =
                @"ALTER TABLE Collection ADD COLUMN ThirdPartyId uniqueidentifier";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }
        }
    }
}
