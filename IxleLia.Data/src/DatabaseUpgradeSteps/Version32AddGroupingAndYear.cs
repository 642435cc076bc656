/*
 * Upgrade step to schema version 32: adds Song.Grouping as nvarchar(500) and Song.Year as a
 * nullable int. Each column is added and committed in its own transaction, Grouping first, so a
 * failure adding Year leaves Grouping in place while the stored version stays at 31.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version32AddGroupingAndYear : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 32; }
        }

        public override void PerformStep(DbConnection connection)
        {
            AddGrouping(connection);
            AddYear(connection);
        }

        /// <summary>
        /// Nullable with no default, so existing songs simply have no year.
        /// </summary>
        private void AddYear(DbConnection connection)
        {
            const string sql = "ALTER TABLE Song ADD COLUMN Year int NULL";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }
        }

        private void AddGrouping(DbConnection connection)
        {
            const string sql = "ALTER TABLE Song ADD COLUMN Grouping nvarchar(500)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);
                transaction.Commit();
            }
        }
    }
}
