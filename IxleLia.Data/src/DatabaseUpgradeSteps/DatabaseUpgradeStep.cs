/*
 * Base for upgrade steps. Each step names the schema version it brings the database to and does
 * its work in PerformStep on a connection the caller passes. The helpers run one SQL statement as
 * a non-query on a command that they dispose afterwards.
 */
using System.Data.Common;

namespace IxleLia.Data.DatabaseUpgradeSteps
{
    internal abstract class DatabaseUpgradeStep
    {
        public abstract int TargetSchemaVersion { get; }

        public abstract void PerformStep(DbConnection connection);

        protected void ExecuteSql(DbConnection connection, string sql)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        protected void ExecuteSql(DbConnection connection, string sql, params DbParameter[] parameters)
        {
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;

                // Parameters are added in the order given.
                foreach (DbParameter parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }

                command.ExecuteNonQuery();
            }
        }
    }
}
