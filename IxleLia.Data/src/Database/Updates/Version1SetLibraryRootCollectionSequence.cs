/*
 * The four library root collections were seeded with no Sequence. NHibernate reads that NULL as 0
 * into Collection.Sequence, finds the collection changed and writes it back on every flush. They
 * get the -1 that the mapping and the older schema give a collection by default.
 */
using System.Data;
using Dapper;

namespace IxleLia.Data.Database.Updates
{
    class Version1SetLibraryRootCollectionSequence : Migration
    {
        public override int TargetSchemaVersion => 1;

        public override void PerformStep(IDbConnection connection)
        {
            connection.Execute("UPDATE [Collection] SET [Sequence] = @sequence WHERE [Sequence] IS NULL", new { sequence = -1 });
        }
    }
}
