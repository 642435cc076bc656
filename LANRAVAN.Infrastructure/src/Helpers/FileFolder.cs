/*
 * Holds a folder's path, name, wrapped File entries and optional subfolders, which the caller
 * assigns. CreateWithErrorReading yields a marker with only IsErrorReading set, leaving Name, Path
 * and Files null.
 */
using System.Linq;

namespace LANRAVAN.Infrastructure.Helpers
{
    public class FileFolder
    {
        public FileFolder(string path, string[] filePaths)
        {
            Path = path;
            Files = filePaths.Select(filePath => new File(filePath)).ToArray();
            Name = System.IO.Path.GetFileName(path);
        }

        private FileFolder(bool isErrorReading)
        {
            IsErrorReading = isErrorReading;
        }
        public static FileFolder CreateWithErrorReading()
        {
            return new FileFolder(true);
        }

        public string Name { get; }
        public string Path { get; }
        public File[] Files { get; }
        public FileFolder[] SubFolders { get; set; }

        /// <summary>
        /// False both when SubFolders was never assigned, as at depth zero, and when it is empty.
        /// </summary>
        public bool HasSubFolders => SubFolders != null && SubFolders.Any();
        public bool IsErrorReading { get; }
    }
}
