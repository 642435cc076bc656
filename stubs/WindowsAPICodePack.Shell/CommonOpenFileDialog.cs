// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (WindowsAPICodePack-Shell, not served):
// picks a folder with the WinForms FolderBrowserDialog, or a file with the WinForms OpenFileDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog : CommonFileDialog
    {
        public bool IsFolderPicker { get; set; }

        public override CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = DefaultDirectory ?? string.Empty })
                {
                    // On cancel, FileName keeps its earlier value here, whereas the library's
                    // FileName getter throws after a cancelled dialog.
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    FileName = dialog.SelectedPath;
                    return CommonFileDialogResult.Ok;
                }
            }

            using (var dialog = new OpenFileDialog { InitialDirectory = DefaultDirectory ?? string.Empty })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
