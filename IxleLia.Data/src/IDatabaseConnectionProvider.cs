/*
 * Supplies exclusive-mode connections and their connection string for DatabaseUpgrader.
 */
using System.Data.Common;

namespace IxleLia.Data
{
    public interface IDatabaseConnectionProvider
    {
        string GetExclusiveModeConnectionString();
        DbConnection GetExclusiveModeConnection();
    }
}
