/*
 * Finds files below a folder. Folders that cannot be read (no access, removed while scanning) are
 * skipped rather than ending the scan.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxleLia.Framework.ProgressReporting
{
    public static class FolderSearch
    {
        public class FoundFile
        {
            public FoundFile(string path)
            {
                Path = path;
            }

            public string Path { get; }
        }

        /// <summary>
        /// Walks the tree depth first with an explicit stack instead of recursion. The walk is
        /// lazy: a folder is read only when the caller enumerates past the files of the folder
        /// before it, so an unreadable folder is found and skipped at enumeration time. If the
        /// starting folder itself cannot be read, the sequence is empty.
        /// </summary>
        public static IEnumerable<FoundFile> RecursiveScan(string folderPath)
        {
            var folders = new Stack<string>();
            folders.Push(folderPath);
            while (folders.Count > 0)
            {
                var folder = folders.Pop();
                string[] files;
                string[] subfolders;
                try
                {
                    files = Directory.GetFiles(folder);
                    // Both lists are read before any file is yielded, so if either read fails,
                    // that folder's files are skipped along with its subfolders.
                    subfolders = Directory.GetDirectories(folder);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    continue;
                }

                foreach (var file in files)
                {
                    yield return new FoundFile(file);
                }

                // Pushing in reverse makes subfolders pop in the order GetDirectories returned
                // them. For example, [A, B, C] is pushed as C, B, A, so A and its whole subtree
                // are scanned before B.
                for (var i = subfolders.Length - 1; i >= 0; i--)
                {
                    folders.Push(subfolders[i]);
                }
            }
        }

        public static bool FilePathHasInvalidChars(string path)
        {
            return path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;
        }
    }
}
