using System.Collections.Generic;

namespace IxleLia.Services
{
    public abstract class ThirdPartyLibraryService : ThirdPartyLibraryReader
    {
        public abstract bool IsAppInstalled();

        public abstract bool IsAppOpen();

        public abstract IEnumerable<string> WatchPaths { get; }

        public ThirdPartyLibraryService(ISupportedFilesService supportedFileService) : base(supportedFileService)
        {
        }

        /// <summary>
        /// Null means the size is unknown unless a subclass supplies it.
        /// </summary>
        public virtual long? GetFileSizeInBytes()
        {
            return null;
        }

        /// <summary>
        /// Default of 1000 bytes unless a subclass overrides it.
        /// </summary>
        public virtual long GetAverageSongSizeInBytes()
        {
            return 1000;
        }
    }
}
