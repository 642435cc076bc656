/*
 * Fills a new SQLite database with its fixed starting rows. SeedAll runs in order: first the four
 * library type rows, then one root collection per library type. The type inserts each run on their
 * own. The four collection inserts share one transaction.
 */
using System;
using System.Data.SQLite;

namespace IxleLia.Data.Database
{
    public class DatabaseSeeder
    {
        public static void SeedAll(SQLiteConnection connection)
        {
            SeedLibraryTypes(connection);
            SeedRootLibraryCollections(connection);
        }

        public static void SeedLibraryTypes(SQLiteConnection connection)
        {
            // These fixed ids equal the numeric values of the LibraryTypes enum (IxleLia 1, Serato
            // 2, Traktor 3, ITunes 4). So the casts in SeedRootLibraryCollection point at these
            // rows. All (5) gets no row.
            ExecuteSql(connection, @"INSERT INTO [LibraryType] (Id, Name) Values(1, 'IxleLia');");
            ExecuteSql(connection, @"INSERT INTO [LibraryType] (Id, Name) Values(2, 'Serato');");
            ExecuteSql(connection, @"INSERT INTO [LibraryType] (Id, Name) Values(3, 'Traktor');");
            ExecuteSql(connection, @"INSERT INTO [LibraryType] (Id, Name) Values(4, 'ITunes');");
        }

        public static void SeedRootLibraryCollections(SQLiteConnection connection)
        {
            // The four inserts commit together. If any insert throws, the transaction is disposed
            // without Commit, and none of them stay.
            using (var transaction = connection.BeginTransaction())
            {
                SeedRootLibraryCollection(connection, LibraryType.IxleLiaDefaultCollectionId, "LANRAVANRoot", LibraryTypes.IxleLia);
                SeedRootLibraryCollection(connection, LibraryType.TraktorDefaultCollectionId, "TraktorRoot", LibraryTypes.Traktor);
                SeedRootLibraryCollection(connection, LibraryType.ITunesDefaultCollectionId, "ITunesRoot", LibraryTypes.ITunes);
                SeedRootLibraryCollection(connection, LibraryType.SeratoDefaultCollectionId, "SeratoRoot", LibraryTypes.Serato);

                transaction.Commit();
            }
        }

        /// <summary>
        /// Inserts one collection row flagged as a library, using the given Guid both as its own id
        /// and as its third-party id.
        /// </summary>
        static void SeedRootLibraryCollection(SQLiteConnection connection, Guid id, string name, LibraryTypes libraryType)
        {
            const string sql = @"INSERT INTO [Collection] (Id, ThirdPartyId, Name, LibraryTypeId, IsLibrary) 
                        VALUES(@Id, @Id, @Name, @LibraryTypeId, 1);";

            var idParameter = new SQLiteParameter("Id", id);
            var nameParameter = new SQLiteParameter("Name", name);
            // Casting the enum stores its number, for example Traktor becomes 3, matching the
            // LibraryType row seeded with that id.
            var libraryTypeIdParameter = new SQLiteParameter("LibraryTypeId", (int) libraryType);

            ExecuteSql(connection, sql, idParameter, nameParameter, libraryTypeIdParameter);
        }

        static void ExecuteSql(SQLiteConnection connection, string sql)
        {
            using (var sqLiteCommand = connection.CreateCommand())
            {
                sqLiteCommand.CommandText = sql;
                sqLiteCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Attaches each parameter to the command before running it. The parameter names must match
        /// the @ placeholders in the SQL text.
        /// </summary>
        static void ExecuteSql(SQLiteConnection connection, string sql, params SQLiteParameter[] parameters)
        {
            using (var sqLiteCommand = connection.CreateCommand())
            {
                sqLiteCommand.CommandText = sql;
                foreach (var parameter in parameters)
                {
                    sqLiteCommand.Parameters.Add(parameter);
                }
                sqLiteCommand.ExecuteNonQuery();
            }
        }
    }
}
