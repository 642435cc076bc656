/*
 * Upgrade step to schema version 33: adds a nullable Song.Album column of nvarchar(500) in one
 * transaction; existing songs start with no album.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version33AddAlbumColumn : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 33; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "ALTER TABLE Song ADD COLUMN Album nvarchar(500)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);
                transaction.Commit();
            }
        }
    }
}
