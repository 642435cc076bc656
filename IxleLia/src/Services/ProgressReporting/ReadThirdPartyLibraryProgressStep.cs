using IxleLia.Framework.ProgressReporting;

namespace IxleLia.Services.ProgressReporting
{
    /// <summary>
    /// Progress of reading a library is estimated as songs read times average song size, divided by
    /// library file size.
    /// </summary>
    public class ReadThirdPartyLibraryProgressStep : ProgressStep
    {
        private readonly ThirdPartyLibraryService _libraryService;
        private long? _cachedFileSize;
        private long? _cachedAverageSongSize;
        private int _totalSongsRead;
        private bool _isGetFileSizeImplemented = true;
        private object _songsReadLock = new object();

        public ReadThirdPartyLibraryProgressStep(ThirdPartyLibraryService libraryService, int number, string description) : base(number, description, null)
        {
            _libraryService = libraryService;
        }

        public override void IncrementProgress(int increment)
        {
            // Once the service reports no file size, progress stays unchanged for the rest of this
            // step.
            if(_isGetFileSizeImplemented == false)
                return;

            if (_cachedFileSize == null)
            {
                _cachedFileSize = _libraryService.GetFileSizeInBytes();
                _cachedAverageSongSize = _libraryService.GetAverageSongSizeInBytes();
                if (_cachedFileSize == null)
                {
                    _isGetFileSizeImplemented = false;
                    return;
                }
            }
            lock (_songsReadLock)
            {
                _totalSongsRead += increment;
                // For example 500 songs of 8,000 bytes average in a 400,000,000 byte file gives
                // 100 * 4,000,000 / 400,000,000, which is 1 percent.
                _progress = System.Math.Min(100, System.Convert.ToInt32(100 * (_totalSongsRead * _cachedAverageSongSize).Value / (double)_cachedFileSize.Value));
            }
        }
    }
}
