/*
 * Turns the raw paths of a drop into entries for folders and supported music files, and drops
 * everything else.
 */
namespace IxleLia.Framework.UI.DragDrop
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using IxleLia.Services;

    public class DragPathInfo
    {
        public string Path { get; private set; }
        public bool IsDirectory { get; private set; }

        public static IEnumerable<DragPathInfo> GetValidDragPaths(string[] rawPaths)
        {
            if (rawPaths != null)
            {
                // The query is deferred: attributes and file support are checked each time the
                // result is enumerated, not when this method returns.
                return from path in rawPaths
                       let isDirectory = PathIsDirectory(path)
                       where isDirectory || new SupportedFilesService().IsSupportedMusicFile(path)
                       select new DragPathInfo { Path = path, IsDirectory = isDirectory };
            }
            else
            {
                return Enumerable.Empty<DragPathInfo>();
            }
        }

        private static bool PathIsDirectory(string path)
        {
            try
            {
                // Any failure, such as a missing path or denied access, counts as not a directory,
                // so the path is kept only if it passes the music-file check.
                return (File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
