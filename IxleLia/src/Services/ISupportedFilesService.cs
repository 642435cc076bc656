using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace IxleLia.Services
{
    public interface ISupportedFilesService
    {
        bool IsSupportedMusicFile(string path);
        /// <summary>
        /// Filters paths down to supported music files; tag-editing support is checked separately.
        /// </summary>
        IEnumerable<string> RemoveUnsupportedMusicFiles(IEnumerable<string> paths);
        bool IsTagEditingSupported(string path);
    }
}
