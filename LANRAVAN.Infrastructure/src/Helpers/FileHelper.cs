/*
 * Builds a FileFolder tree from disk, limited by depth and an extension filter. It also checks
 * file names and guesses whether a path names a file or a folder. GetFileFolderRecursively
 * normalises the extensions with FormatExtensions and lists the matching files. It then recurses
 * into each subdirectory with depth minus one, and drops subfolders that failed to read from their
 * parent.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LANRAVAN.Infrastructure.Helpers
{
    public static class FileHelper
    {
        public static FileFolder GetFileFolderRecursively(string path, int depth, string[] validExtensions)
        {
            // Make it more user friendly.
            // .fasta and ssv should be acceptable inputs
            var formattedExtensions = FormatExtensions(validExtensions);
            // FormatExtensions runs before this try, so a badly formed extension throws
            // ArgumentException to the caller rather than yielding an error marker.
            string[] files = null;
            try
            {
                // The match is a case-insensitive suffix test, so ".fasta" matches "Run.FASTA".
                files = Directory
                .GetFiles(path)
                .Where(file => formattedExtensions.Any(extension => file.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
                .ToArray();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                // The parent's Where filter removes this marker, so an unreadable subfolder simply
                // disappears from the tree.
                return FileFolder.CreateWithErrorReading();
            }

            var mainFolder = new FileFolder(path, files);
            // Depth 0 returns the files with SubFolders left null. A negative depth never reaches
            // zero, so recursion descends through every level.
            if (depth == 0)
                return mainFolder;

            try
            {
                var subFolders = Directory.GetDirectories(path);
                mainFolder.SubFolders = subFolders
                    .Select(subFolder => GetFileFolderRecursively(subFolder, depth - 1, validExtensions))
                    .Where(subFolder => !subFolder.IsErrorReading)
                    .ToArray();
            }
            catch (Exception)
            {
                // A failure while listing or recursing discards the files already found for this
                // folder as well.
                return FileFolder.CreateWithErrorReading();
            }

            return mainFolder;
        }

        public static string GetFolderName(string path)
        {
            var dir = new DirectoryInfo(path);
            return dir.Name;
        }

        public static bool FileNameContainsInvalidCharacters(string fileName)
        {
            // Uses a fixed set of characters, while IsValidFileName below uses the platform's
            // list.
            char[] invalidCharacters = new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };
            return fileName.IndexOfAny(invalidCharacters) != -1;
        }

        public static bool IsValidFileName(string fileName)
        {
            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Examples: "fasta" becomes ".fasta", "*.ssv" becomes ".ssv", ".txt" is unchanged, and
        /// "tar.gz" throws.
        /// </summary>
        private static string[] FormatExtensions(string[] extensions)
        {
            return extensions.Select(extension =>
            {
                if (extension.StartsWith("."))
                {
                    return extension;
                }

                if (extension.StartsWith("*."))
                {
                    // Drops only the leading asterisk and keeps the dot.
                    return extension.Substring(1, extension.Length - 1);
                }

                if (!extension.Contains('.'))
                {
                    return "." + extension;
                }

                throw new ArgumentException("File extension " + extension + " is not valid");
            })
            .ToArray();
        }

        /// <summary>
        /// A trailing slash or backslash means Folder. Otherwise a non-blank extension means File,
        /// and anything else means Folder, so "data/run1" is a Folder and "a/b.txt" is a File.
        /// </summary>
        public static FileOrFolder IsFileOrFolder(string path)
        {
            var folderIdentifyingEndings = new[] { "\\", "/" };
            if (folderIdentifyingEndings.Any(x => path.EndsWith(x)))
            {
                return FileOrFolder.Folder;
            }

            if (!String.IsNullOrWhiteSpace(Path.GetExtension(path)))
            {
                return FileOrFolder.File;
            }
            return FileOrFolder.Folder;
        }
    }
}
