/*
 * Upgrade step to schema version 17: indexes SongSegment by SongID in one transaction.
 * DatabaseUpgrader orders steps by TargetSchemaVersion, so this runs between steps 16 and 18.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version2AddSongSegmentIndexBySongId : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 17; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "CREATE INDEX idx_SongSegment_SongID ON SongSegment(SongID)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);
                
                transaction.Commit();
            }
        }
    }
}
