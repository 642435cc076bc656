/*
 * Splits a path into file name, base name and extension. A name with more than one dot is split at
 * '.' through the Before and After extensions; otherwise System.IO.Path does the split, so "x.txt"
 * gives "x" and ".txt".
 */
using LANRAVAN.Infrastructure.Extensions;
using System.IO;
using System.Linq;

namespace LANRAVAN.Infrastructure.Helpers
{
    public class File
    {
        public File(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
            // Counts dots in the file name only, so dots in folder names do not change the branch.
            if (Name.Count(n => n =='.') > 1)
            {
                ExtensionlessName = Name.Before('.');
                Extension = Name.After('.');
            }
            else
            {
                ExtensionlessName = System.IO.Path.GetFileNameWithoutExtension(path);
                Extension = System.IO.Path.GetExtension(path);
            }
        }

        public string Path { get; }
        public string Name { get; }
        public string ExtensionlessName { get; }
        public string Extension { get; }
    }
}
