/*
 * Hashes a file path after lowercasing it, so paths that differ only in letter case hash
 * identically.
 */
using System.Diagnostics.CodeAnalysis;

namespace IxleLia.Data
{
    public static class PathUtilities
    {
        [SuppressMessage("ReSharper", "AccessToModifiedClosure")]
        public static string CreateFilePathHash(string filePath)
        {
            return Md5Utilities.GetMd5HashAsHex(filePath.ToLowerInvariant());
        }
    }
}
