/*
 * Inserts reference data: four LibraryType rows and one root library Collection for each library
 * type. SeedAll runs both parts in that order, and the Version26AddLibraryTypeTable and
 * Version28AddLibraryDefaultCollections upgrade steps each call one part when its table or column
 * appears. Every statement runs directly on the given connection, which must already be open.
 */
using System;
using System.Data.Common;
using System.Data.SqlServerCe;

namespace IxleLia.Data
{
    public class DatabaseSeeder
    {
        /// <summary>
        /// Types must come first: Collection.LibraryTypeId has a foreign key to LibraryType, so a
        /// collection row referencing an unseeded type would be rejected.
        /// </summary>
        public static void SeedAll(DbConnection connection)
        {
            SeedLibraryTypes(connection);
            SeedRootLibraryCollections(connection);
        }

        /// <summary>
        /// Ids are fixed literals and LibraryType.Id is the primary key, so calling this on a table
        /// that already holds these rows fails on the first duplicate. It opens no transaction of
        /// its own; in Version26AddLibraryTypeTable it runs inside that step's transaction.
        /// </summary>
        public static void SeedLibraryTypes(DbConnection connection)
        {
            ExecuteSql(connection, @"INSERT INTO [LibraryType](Id, Name) Values(1, 'IxleLia');");
            ExecuteSql(connection, @"INSERT INTO [LibraryType](Id, Name) Values(2, 'Serato');");
            ExecuteSql(connection, @"INSERT INTO[LibraryType](Id, Name) Values(3, 'Traktor');");
            ExecuteSql(connection, @"INSERT INTO[LibraryType](Id, Name) Values(4, 'ITunes');");
        }

        public static void SeedRootLibraryCollections(DbConnection connection)
        {
            // If any insert throws, Commit is skipped and disposing the uncommitted transaction
            // rolls back the inserts already made.
            using (DbTransaction transaction = connection.BeginTransaction())
            {
                SeedRootLibraryCollection(connection, LibraryType.IxleLiaDefaultCollectionId, "LANRAVANRoot", LibraryTypes.IxleLia);
                SeedRootLibraryCollection(connection, LibraryType.TraktorDefaultCollectionId, "TraktorRoot", LibraryTypes.Traktor);
                SeedRootLibraryCollection(connection, LibraryType.ITunesDefaultCollectionId, "ITunesRoot", LibraryTypes.ITunes);
                SeedRootLibraryCollection(connection, LibraryType.SeratoDefaultCollectionId, "SeratoRoot", LibraryTypes.Serato);

                transaction.Commit();
            }
        }

        private static void SeedRootLibraryCollection(DbConnection connection, Guid id, string name, LibraryTypes libraryType)
        {
            // @Id appears twice, so each root collection gets a ThirdPartyId equal to its Id;
            // IsLibrary is written as the literal 1.
            var insertSql = @"INSERT INTO [Collection]
                                (Id, ThirdPartyId, Name, LibraryTypeId, IsLibrary) 
                                Values(@Id, @Id, @Name, @LibraryTypeId, 1);";

            SqlCeParameter idParameter = new SqlCeParameter("Id", id);
            SqlCeParameter nameParameter = new SqlCeParameter("Name", name);
            // The enum value is stored as its integer, so it must match an Id inserted by
            // SeedLibraryTypes or the foreign key rejects the row.
            SqlCeParameter libraryTypeIdParameter = new SqlCeParameter("LibraryTypeId", (int)libraryType);

            ExecuteSql(connection, insertSql, idParameter, nameParameter, libraryTypeIdParameter);
        }

        /// <summary>
        /// Runs one statement that returns no rows; used for the fixed LibraryType inserts.
        /// </summary>
        private static void ExecuteSql(DbConnection connection, string sql)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Parameters are attached in the order given; with none supplied the statement runs as
        /// plain text.
        /// </summary>
        private static void ExecuteSql(DbConnection connection, string sql, params DbParameter[] parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;

            foreach (DbParameter parameter in parameters)
            {
                command.Parameters.Add(parameter);
            }

            command.ExecuteNonQuery();
        }
    }
}
