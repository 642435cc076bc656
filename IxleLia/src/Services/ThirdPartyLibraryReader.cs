using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Domain;

namespace IxleLia.Services
{
    /// <summary>
    /// Reads the playlists and tracks of another program's library. After a read,
    /// DistinctSongFiles holds each supported music file of it once.
    /// </summary>
    public abstract class ThirdPartyLibraryReader
    {
        private readonly ISupportedFilesService _supportedFilesService;

        protected ThirdPartyLibraryReader(ISupportedFilesService supportedFilesService)
        {
            _supportedFilesService = supportedFilesService;
        }

        public IEnumerable<string> DistinctSongFiles { get; private set; } = Enumerable.Empty<string>();

        public IEnumerable<ThirdPartyCollection> ReadThirdPartyCollections(Action<int> chunkRead = null)
        {
            var collections = ReadCollections(chunkRead).ToList();

            var files = collections.SelectMany(c => c.Tracks).Select(t => t.FilePath).Distinct();
            DistinctSongFiles = _supportedFilesService.RemoveUnsupportedMusicFiles(files).ToList();

            return collections;
        }

        protected abstract IEnumerable<ThirdPartyCollection> ReadCollections(Action<int> chunkRead = null);
    }
}
