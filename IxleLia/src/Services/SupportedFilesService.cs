using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxleLia.Services
{
    class SupportedFilesService : ISupportedFilesService, IService
    {
        /// <summary>
        /// Matching depends on the exact extension string from Path.GetExtension, including the
        /// leading dot; a path with no extension yields an empty string.
        /// </summary>
        public bool IsSupportedMusicFile(string path)
        {
            return CommonConstants.MusicFileExtensions.Contains(Path.GetExtension(path));
        }

        /// <summary>
        /// Filtering is deferred and runs again on each enumeration.
        /// </summary>
        public IEnumerable<string> RemoveUnsupportedMusicFiles(IEnumerable<string> paths)
        {
            return paths.Where(p => IsSupportedMusicFile(p));
        }

        public bool IsTagEditingSupported(string path)
        {
            return CommonConstants.TagableMusicFileExtensions.Contains(Path.GetExtension(path));
        }
    }
}
