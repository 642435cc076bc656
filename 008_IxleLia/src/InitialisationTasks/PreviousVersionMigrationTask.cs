/*
 * Notes, before this version creates its own song database, whether the previous major release
 * left one behind, so the user can be asked about moving to it (Settings.PromptForMigration).
 */
using IxleLia.Properties;
using IxleLia.Services;

namespace IxleLia.InitialisationTasks
{
    internal class PreviousVersionMigrationTask : IInitialisationTask
    {
        public bool DoTask()
        {
            Settings.Default.PromptForMigration = StartupMigrationService.IsMigrationNecessary();
            Settings.Default.Save();
            return true;
        }
    }
}
