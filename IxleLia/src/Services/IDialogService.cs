using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.IconPacks;
using IxleLia.Framework;
using IxleLia.Framework.UI;

namespace IxleLia.Services
{
    /// <summary>
    /// Maybe results separate a cancelled picker from a chosen value. Nullable bool results leave
    /// room for a dialog closed without an answer.
    /// </summary>
    public interface IDialogService
    {
        Maybe<IList<string>> ShowChooseFilesDialog(string filter, bool allowMultipleSelection);
        /// <summary>
        /// filter defaults to all files and uses the pipe-separated display|pattern form that file
        /// dialogs expect.
        /// </summary>
        Maybe<string> ShowSaveFileDialog(string defaultFileName, string filter = "All Files|*.*");
        Maybe<string> ShowChooseFolderDialog(string description, bool allowMakeNewFolder);
        void ShowErrorMessage(string message);
        void ShowWarningMessage(string message);
        bool? ShowDialog(Window dialog);
        bool? ShowConfirm(string prompt);
        bool? ShowConfirm(string prompt, string acceptButtonText);
        bool? ShowConfirm(string prompt, PackIconMaterialKind materialsIconKind, string subText = null, string acceptButtonText = null, string cancelButtonText = null);
        bool? ShowDialogForViewModel(DialogViewModel viewModel);
        void ShowWindowForViewModel(DialogViewModel viewModel, Thickness? sectionBorderPadding = null);
        bool? ShowInformation(string message, string subText = null);
        void ShowOperationProgress(IOperationProgressSource progressSource);
        void LaunchUri(string uri);
        bool? ShowTraktorOpenDialog(string cancelButtonText = "Cancel");
        void ShowProgressAndReportErrors(System.Threading.Tasks.Task task, string operationText);
    }
}
