/*
 * Contract for caching audio peak results per file: fetch, store, keep an entry valid, and follow
 * a source file rename.
 */
namespace IxleLia.Audio
{
    public interface IAudioPeakCache
    {
        ReadAudioPeaksResult GetCachedAudioPeaks(string fileName);

        void CachePeaks(ReadAudioPeaksResult result, string fileName);

        void MarkCacheFileAsStillValid(string fileName);

        void NotifySourceFileRename(string originalPath, string newPath);
    }
}
