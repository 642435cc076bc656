/*
 * Upgrade step to schema version 25: adds a nullable image column named Artwork to Song in one
 * transaction, so existing songs start with no artwork.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version25AddArtwork : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 25; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql =
                @"ALTER TABLE Song ADD COLUMN Artwork image NULL";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }
        }
    }
}
