/*
 * Brings the SQL CE database schema up to the highest version any upgrade step in this assembly
 * targets. EnsureSchemaIsUpToDate finds every concrete DatabaseUpgradeStep by reflection, sorts
 * them by TargetSchemaVersion and takes the last one's version as the target. A check over a plain
 * connection decides whether work is needed; only then does UpgradeDatabase open an exclusive-mode
 * connection from the provider and run the pending steps, storing the new version after each. SQL
 * CE file-sharing errors become DatabaseUpgradeException with a message for the user; other SQL CE
 * errors propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;
using System.Reflection;
using Dapper;
using IxleLia.Data.DatabaseUpgradeSteps;

namespace IxleLia.Data
{
    public class DatabaseUpgrader
    {
        /// <summary>
        /// Supplies the exclusive-mode connection used only for the actual upgrade; the version
        /// check instead uses the connection string passed to EnsureSchemaIsUpToDate.
        /// </summary>
        private readonly IDatabaseConnectionProvider _connectionProvider;

        /// <summary>
        /// Native SQL CE error number this class treats as the database file being held by another
        /// process; compared against SqlCeException.NativeError in every catch block.
        /// </summary>
        private const int FileSharingError = 25035;

        public DatabaseUpgrader(IDatabaseConnectionProvider connectionProvider)
        {
            _connectionProvider = connectionProvider;
        }

        /// <summary>
        /// Throws InvalidOperationException from Last() if no step classes exist, and
        /// InvalidOperationException when the stored version is newer than the target.
        /// </summary>
        public void EnsureSchemaIsUpToDate(string connectionString)
        {
            try
            {
                IList<DatabaseUpgradeStep> upgradeSteps = GetUpgradeStepsInOrder();
                // Steps are sorted ascending, so Last() gives the highest version; for example, if
                // the highest step targets 34, the target is 34.
                int targetSchemaVersion = upgradeSteps.Last().TargetSchemaVersion;

                if (IsUpgradeRequired(connectionString, targetSchemaVersion))
                {
                    UpgradeDatabase(upgradeSteps);
                }
            }
            catch (SqlCeException ex)
            {
                if (ex.NativeError == FileSharingError)
                {
                    throw new DatabaseUpgradeException(
                        "Exclusive access to the IxleLia database is required so that it can be upgraded.\n" +
                        "Please close other instances of IxleLia and try again.");
                }

                // Any other SQL CE error propagates with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Opens a short-lived connection with the caller's string, not in exclusive mode, just to
        /// read the stored version; it is disposed before the upgrade opens its exclusive
        /// connection.
        /// </summary>
        private bool IsUpgradeRequired(string connectionString, int targetSchemaVersion)
        {
            try
            {
                using (var sqlCEConnection = new SqlCeConnection(connectionString))
                {
                    sqlCEConnection.Open();

                    int? existingDatabaseSchemaVersion = GetDatabaseSchemaVersion(sqlCEConnection);

                    // No version row means a blank database, so work is needed.
                    if (existingDatabaseSchemaVersion == null)
                    {
                        return true;
                    }

                    if (existingDatabaseSchemaVersion.Value == targetSchemaVersion)
                    {
                        return false;
                    }

                    // A stored version above the target, such as 35 against 34, means a newer
                    // build wrote the file; the method stops instead of running against an unknown
                    // schema.
                    if (existingDatabaseSchemaVersion.Value > targetSchemaVersion)
                    {
                        throw new InvalidOperationException("The"+
                        		" database on your computer is from a new version of IxleLia than the one you are running.");
                    }

                    // The only case left is a stored version below the target, for example 30
                    // against 34.
                    return true;
                }
            }
            catch (SqlCeException ex)
            {
                // Opening fails with this error while another process holds the file exclusively;
                // the message attributes that to a concurrent upgrade.
                if (ex.NativeError == FileSharingError)
                {
                    throw new DatabaseUpgradeException(
                        "The IxleLia database is being upgraded by another instance of IxleLia.\n" +
                        "Please wait a moment, then try again.");
                }

                throw;
            }
        }

        /// <summary>
        /// Re-reads the version on the exclusive connection instead of reusing the earlier check,
        /// so the steps chosen match the file as it is once locked.
        /// </summary>
        private void UpgradeDatabase(IList<DatabaseUpgradeStep> upgradeSteps)
        {
            try
            {
                using (DbConnection connection = _connectionProvider.GetExclusiveModeConnection())
                {
                    connection.Open();

                    int? databaseSchemaVersion = GetDatabaseSchemaVersion(connection);

                    if (databaseSchemaVersion == null)
                    {
                        // The database has no schema version, which means we are dealing with a new, blank database.
                        // In this case we don't have to execute all upgrade steps to get the database to the correct schema
                        // version: We can just create it from scratch.
                        int targetSchemaVersion = upgradeSteps.Last().TargetSchemaVersion;
                        WriteTargetSchemaVersionToDatabase(targetSchemaVersion, connection);
                    }
                    else
                    {
                        // SkipWhile depends on the ascending order: with a stored version of 30 it
                        // skips every step up to 30 and runs 31, 32, 33 and 34 in turn.
                        var upgradeStepsToPerform = upgradeSteps.SkipWhile(step => step.TargetSchemaVersion <= databaseSchemaVersion);

                        foreach (DatabaseUpgradeStep upgradeStep in upgradeStepsToPerform)
                        {
                            upgradeStep.PerformStep(connection);

                            // Writing the version after each step means a failure partway leaves
                            // the stored version at the last completed step, so the next run
                            // resumes with the step that failed.
                            WriteTargetSchemaVersionToDatabase(upgradeStep.TargetSchemaVersion, connection);
                        }
                    }
                }
            }
            catch (SqlCeException ex)
            {
                if (ex.NativeError == FileSharingError)
                {
                    throw new DatabaseUpgradeException(
                        "Exclusive access to the IxleLia database is required so that it can be upgraded.\n" +
                        "Please close other instances of IxleLia and try again.");
                }

                throw;
            }
        }

        /// <summary>
        /// Deletes all rows and inserts one in a single serializable transaction, so the table ends
        /// up holding exactly one row with the new version.
        /// </summary>
        private static void WriteTargetSchemaVersionToDatabase(int targetSchemaVersion, DbConnection connection)
        {
            using (DbTransaction transaction = connection.BeginTransaction(IsolationLevel.Serializable))
            {
                connection.Execute("delete from SchemaVersion");
                connection.Execute(
                    "insert SchemaVersion(Version) Values(@newVersion)",
                    new { newVersion = targetSchemaVersion });

                transaction.Commit();
            }
        }

        /// <summary>
        /// FirstOrDefault on an empty table yields null for int?, which callers treat as a blank
        /// database. Any SQL CE query failure is wrapped in InvalidOperationException with the
        /// original as inner exception, so it is not seen as a SqlCeException further up.
        /// </summary>
        private int? GetDatabaseSchemaVersion(DbConnection connection)
        {
            try
            {
                return
                    connection
                        .Query<int?>("select Version from SchemaVersion order by Version desc")
                        .FirstOrDefault();
            }
            catch (SqlCeException ex)
            {
                const string errorMessage = "Could not query the schema version of the database.";
                throw new InvalidOperationException(errorMessage, ex);
            }
        }

        /// <summary>
        /// Creates every non-abstract DatabaseUpgradeStep subclass in this assembly through its
        /// parameterless constructor, so adding a step class is enough to include it. A step type
        /// without such a constructor makes Activator throw, and two steps with the same version
        /// would both be run.
        /// </summary>
        private IList<DatabaseUpgradeStep> GetUpgradeStepsInOrder()
        {
            return
                Assembly
                    .GetExecutingAssembly()
                    .GetTypes()
                    .Where(t => typeof(DatabaseUpgradeStep).IsAssignableFrom(t) && !t.IsAbstract)
                    .Select(Activator.CreateInstance)
                    .Cast<DatabaseUpgradeStep>()
                    .OrderBy(s => s.TargetSchemaVersion)
                    .ToList();
        }
    }
}
