/*
 * Shell actions: opens Explorer on the folder of a file with the file selected, or on the folder
 * alone when the file is no longer there.
 */
using System.Diagnostics;
using System.IO;

namespace IxleLia.UI
{
    public static class ShellHelpers
    {
        public static void ShowFileInFolder(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            if (File.Exists(filePath))
            {
                Process.Start("explorer.exe", $"/select,\"{filePath}\"")?.Dispose();
                return;
            }

            var folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                Process.Start("explorer.exe", $"\"{folder}\"")?.Dispose();
            }
        }
    }
}
