/*
 * Lets the user pick a folder, using the Code Pack common dialog where the platform supports it
 * and a WinForms FolderBrowserDialog otherwise, and returns the chosen path or a "NoSelection"
 * failure.
 */
using LANRAVAN.Infrastructure.Functional;
using System.Windows.Forms;

namespace LANRAVAN.Infrastructure.Files;

public static class DialogHelper
{
    public static Result<string> ShowFolderDialog(string defaultDirectory = "")
    {
        if (Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialog.IsPlatformSupported)
        {
            using Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog dialog = new()
            {
                IsFolderPicker = true
            };

            // A null or empty default leaves the dialog's own starting folder.
            if (!string.IsNullOrEmpty(defaultDirectory))
            {
                dialog.DefaultDirectory = defaultDirectory;
            }

            return dialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok 
                ? Result.Ok(dialog.FileName) 
                : Result.Fail<string>("NoSelection");
        }

        using FolderBrowserDialog fallback = new();
        // Any result except Cancel counts as a selection here, whereas the branch above requires
        // Ok.
        return fallback.ShowDialog() == DialogResult.Cancel 
            ? Result.Fail<string>("NoSelection") 
            : Result.Ok(fallback.SelectedPath);
    }
}
