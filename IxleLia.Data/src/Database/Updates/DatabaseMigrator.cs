/*
 * Brings the SQLite schema up to the newest version known to this assembly. It finds every
 * concrete Migration subclass by reflection and sorts them by target version. It then compares the
 * highest target with the SchemaVersion value in the _Param table. If the database is behind, it
 * runs the remaining steps in order and records the version after each one. A database with no
 * version is stamped with the highest version and no steps run. A newer database causes an error.
 * Failures other than DatabaseMigrationException reach callers wrapped in one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Dapper;

namespace IxleLia.Data.Database.Updates
{
    public class DatabaseMigrator
    {
        private readonly SqliteConnectionProvider _connectionProvider;

        public DatabaseMigrator(SqliteConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        public void EnsureSchemaIsUpToDate()
        {
            try
            {
                var updateSteps = GetUpdateStepsInOrder();
                // The target is the highest step's version, for example 5 for steps 2, 3 and 5.
                // With no steps at all it is 1.
                var newSchemaVersion = updateSteps.LastOrDefault()?.TargetSchemaVersion ?? 1;

                if (IsMigrationRequired(newSchemaVersion) == false)
                    return;

                Migrate(updateSteps);
            }
            catch (DatabaseMigrationException)
            {
                // this is a database migration exception, so just rethrow it as is
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped, including the InvalidOperationException from
                // GetDatabaseSchemaVersion, so callers catch one exception type.
                throw new DatabaseMigrationException("Something went wrong checking the IxleLia database. Please make sure other IxleLia instances are not running and try again.", ex);
            }
        }

        /// <summary>
        /// Example: with a target of 5, a stored version of 3 or no stored version gives true, 5
        /// gives false, and 7 throws.
        /// </summary>
        bool IsMigrationRequired(int targetSchemaVersion)
        {
            using (var connection = _connectionProvider.CreateConnection())
            {
                connection.Open();

                var databaseSchemaVersion = GetDatabaseSchemaVersion(connection);

                if (databaseSchemaVersion == null)
                    return true;

                if (databaseSchemaVersion.Value == targetSchemaVersion)
                    return false; // Already on the latest version!

                if (databaseSchemaVersion.Value > targetSchemaVersion)
                    throw new DatabaseMigrationException("The database on your computer is from a newer version of IxleLia than the one you are running. Please update IxleLia to the latest version.");

                return true;
            }
        }

        /// <summary>
        /// Opens its own connection and reads the version again rather than reusing the value from
        /// IsMigrationRequired.
        /// </summary>
        void Migrate(IList<Migration> upgradeSteps)
        {
            using (var connection = _connectionProvider.CreateConnection())
            {
                connection.Open();

                var databaseSchemaVersion = GetDatabaseSchemaVersion(connection);

                // a freshly created database has no version yet, so skip all migration steps
                if (databaseSchemaVersion == null)
                {
                    WriteSchemaVersionToDatabase(upgradeSteps.Last().TargetSchemaVersion, connection);
                    return;
                }

                // SkipWhile depends on the ascending order from GetUpdateStepsInOrder. With stored
                // version 3 and steps 2, 3, 4, 5, only 4 and then 5 run.
                foreach (var step in upgradeSteps.SkipWhile(step => step.TargetSchemaVersion <= databaseSchemaVersion))
                {
                    step.PerformStep(connection);
                    // Recording the version after each step means that if a later step fails, the
                    // database keeps the last finished version. The next run resumes from there.
                    WriteSchemaVersionToDatabase(step.TargetSchemaVersion, connection);
                }
            }
        }

        static void WriteSchemaVersionToDatabase(int newSchemaVersion, IDbConnection connection)
        {
            // An UPDATE only changes an existing SchemaVersion row. It never adds one.
            connection.Execute("UPDATE [_Param] SET [Value] = @newVersion WHERE [Key] = 'SchemaVersion'", new { newVersion = newSchemaVersion });
        }

        int? GetDatabaseSchemaVersion(IDbConnection connection)
        {
            try
            {
                // If several SchemaVersion rows exist, the descending order makes FirstOrDefault
                // take the highest one. If there are none, the result is null.
                var schemaVersion = connection.Query("SELECT [Value] FROM [_Param] WHERE [Key] = 'SchemaVersion' ORDER BY [Value] DESC").FirstOrDefault();

                if (schemaVersion?.Value == null)
                    return null;

                // Convert.ToInt32 accepts the stored value whether SQLite returns it as text or as
                // an integer.
                return Convert.ToInt32(schemaVersion.Value);
            }
            catch (SQLiteException e)
            {
                throw new InvalidOperationException("Could not determine the schema version of the IxleLia database.", e);
            }
        }

        IList<Migration> GetUpdateStepsInOrder()
        {
            // Activator.CreateInstance needs a public parameterless constructor on each Migration
            // subclass in this assembly.
            return System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => typeof(Migration).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(Activator.CreateInstance)
                .Cast<Migration>()
                .OrderBy(s => s.TargetSchemaVersion)
                .ToList();
        }
    }

    /// <summary>
    /// Base for one schema step. Subclasses state the version they lead to and run their SQL on the
    /// open connection passed in by Migrate.
    /// </summary>
    abstract class Migration
    {
        public abstract int TargetSchemaVersion { get; }

        public abstract void PerformStep(IDbConnection connection);

        protected void ExecuteSql(IDbConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        protected void ExecuteSql(IDbConnection connection, string sql, params IDbDataParameter[] parameters)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (var parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
