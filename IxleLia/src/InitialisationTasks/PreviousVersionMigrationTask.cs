/*
 * Notes, before this version creates its own song database, whether the previous major release
 * left one behind, so the user can be asked about moving to it (Settings.PromptForMigration).
 * That library is a SQL Server Compact database, which this version cannot read, so the user is
 * told so once instead of being offered the move.
 */
using IxleLia.Properties;
using IxleLia.Services;

namespace IxleLia.InitialisationTasks
{
    internal class PreviousVersionMigrationTask : IInitialisationTask
    {
        private readonly IDialogService _dialogService;

        public PreviousVersionMigrationTask(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public bool DoTask()
        {
            Settings.Default.PromptForMigration = StartupMigrationService.IsMigrationNecessary();
            if (Settings.Default.PromptForMigration)
            {
                _dialogService.ShowInformation("Your IxleLia 8 library cannot be carried over.",
                    "It is a SQL Server Compact database, which this version cannot read. Add your music folders again to analyze your songs.");
                Settings.Default.PromptForMigration = false;
            }

            Settings.Default.Save();
            return true;
        }
    }
}
