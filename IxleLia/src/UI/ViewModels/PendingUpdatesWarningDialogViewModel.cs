/*
 * Shown at exit when some file updates could still not be written (for example while another
 * program held the files), so the user knows those changes are not in the files.
 */
using System.Windows.Input;
using IxleLia.Framework.UI;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    public class PendingUpdatesWarningDialogViewModel : DialogViewModel
    {
        public PendingUpdatesWarningDialogViewModel(IFileUpdateManager fileUpdateManager)
        {
            PendingUpdatesCount = fileUpdateManager.GetPendingOperationsSnapshot().Count;
        }

        public int PendingUpdatesCount { get; }

        public ICommand OkCommand => Commands.GetOrCreateCommand(() => Close(true));
    }
}
