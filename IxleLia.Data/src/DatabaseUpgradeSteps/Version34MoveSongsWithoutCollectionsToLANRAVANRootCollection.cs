/*
 * Upgrade step to schema version 34: gives each song that belongs to no collection a single
 * membership in the IxleLia default root collection, within one transaction.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version34MoveSongsWithoutCollectionsToLANRAVANRootCollection : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 34; }
        }

        public override void PerformStep(DbConnection connection)
        {
            // The left join keeps songs with no matching membership, and membership.Id is null
            // selects exactly those; songs already in any collection are skipped. NEWID() gives
            // each new membership row its own id.
            const string sql = @"insert into songCollectionMembership
                        (Id, CollectionId, SongId)
                        select NEWID(), @lanravanRootCollectionId, song.id from song
                          left join songCollectionMembership membership
                            on song.Id = membership.SongId
                          where membership.Id is null";
            // The parameter name matches @lanravanRootCollectionId in the SQL, and its value is
            // the same Guid that DatabaseSeeder uses for the IxleLia root collection.
            SqlCeParameter lanravanRootParameter = new SqlCeParameter("lanravanRootCollectionId", SqlDbType.UniqueIdentifier);
            lanravanRootParameter.Value = LibraryType.IxleLiaDefaultCollectionId;

            using (DbTransaction transaction = connection.BeginTransaction())
            {
                ExecuteSql(connection, sql, lanravanRootParameter);

                transaction.Commit();
            }
        }
    }
}
