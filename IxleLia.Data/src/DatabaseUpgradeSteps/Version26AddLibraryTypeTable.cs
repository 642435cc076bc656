/*
 * Upgrade step to schema version 26: creates the LibraryType table, seeds its rows through
 * DatabaseSeeder, then adds Collection.LibraryTypeId with a foreign key to it. All of this runs in
 * one transaction that is rolled back and rethrown on any failure.
 */
using System;
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal class Version26AddLibraryTypeTable : DatabaseUpgradeStep
    {
        public override int TargetSchemaVersion
        {
            get { return 26; }
        }

        public override void PerformStep(DbConnection connection)
        {
            DbTransaction transaction = null;
            try
            {
                transaction = connection.BeginTransaction();

                string sql =
                    @"CREATE TABLE [LibraryType] (
	                            Id INT PRIMARY KEY NOT NULL,
	                            Name nvarchar(100)
                        );";

                ExecuteSql(connection, sql);

                // Seeding must precede the foreign key: the new column gives every existing
                // collection the value 1, which has to exist in LibraryType for the constraint to
                // be accepted.
                DatabaseSeeder.SeedLibraryTypes(connection);

                CreateCollectionForeignKey(connection);

                transaction.Commit();
            }
            catch (Exception)
            {
                // After rollback the exception propagates, so PerformStep never returns and
                // DatabaseUpgrader does not record version 26.
                transaction.Rollback();
                throw;
            }
            finally
            {
                transaction.Dispose();
            }
        }

        private void CreateCollectionForeignKey(DbConnection connection)
        {
            // The default of 1 gives every existing collection a library type, since a NOT NULL
            // column cannot be added to a populated table without one.
            ExecuteSql(connection, "ALTER TABLE [Collection] ADD COLUMN [LibraryTypeId] INT NOT NULL DEFAULT(1);");
            ExecuteSql(connection, "ALTER TABLE [Collection] ADD CONSTRAINT [FK_Collection_LibraryType] FOREIGN KEY ([LibraryTypeId]) REFERENCES [LibraryType]([Id])");
        }
    }
}
