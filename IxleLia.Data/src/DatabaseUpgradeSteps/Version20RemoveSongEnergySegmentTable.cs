/*
 * Upgrade step to schema version 20: drops the SongEnergySegment table, but only when
 * INFORMATION_SCHEMA lists it, so databases that never had the table pass this step without error.
 */
using System.Data.Common;
using System.Linq;
using Dapper;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version20RemoveSongEnergySegmentTable : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 20; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "DROP TABLE SongEnergySegment";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                string query = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'SongEnergySegment'";
                // First() cannot fail here because COUNT(*) always yields exactly one row; any
                // count above zero means the table is present.
                bool tableAlreadyExists = connection.Query<int>(query).First() > 0;
                if (tableAlreadyExists)
                {
                    ExecuteSql(connection, sql);
                }

                transaction.Commit();
            }
        }
    }
}
