/*
 * Upgrade step to schema version 31: creates three indexes, two on SongCollectionMembership by
 * SongID and CollectionID and one on Collection by LibraryTypeId. Each index is committed in its
 * own transaction, so a failure on a later one leaves the earlier ones in place while the version
 * stays at its old value.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version31CollectionIndexes : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 31; }
        }

        public override void PerformStep(DbConnection connection)
        {
            const string sql = "CREATE INDEX idx_SongCollectionMembership_SongID ON SongCollectionMembership(SongID)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql);

                transaction.Commit();
            }

            const string sql2 = "CREATE INDEX idx_SongCollectionMembership_CollectionID ON SongCollectionMembership(CollectionID)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql2);

                transaction.Commit();
            }

            // Collection.LibraryTypeId is added by step 26, so this index depends on that step
            // having run first.
            const string sql3 = "CREATE INDEX idx_Collection_LibraryTypeId ON Collection(LibraryTypeId)";

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql3);

                transaction.Commit();
            }
        }
    }
}
