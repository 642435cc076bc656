using System;
using System.IO;
using System.Linq;
using IxleLia.Audio;
using IxleLia.Framework.Extensions;

namespace IxleLia.Audio {
	internal class AudioPeakCache : IAudioPeakCache {
		private const string CacheFileExtension = "peakcache3";
		/// <summary>
		/// Written first in every cache file and checked on read, so an unknown layout is rejected.
		/// </summary>
		private const int CacheFileFormatMarker = 0x4B415031;
		private const int PeakValueSize = 2 * sizeof(double);

		private readonly string _cachePath;

		public AudioPeakCache(string cachePath) {
			_cachePath = cachePath;
		}

		public ReadAudioPeaksResult GetCachedAudioPeaks(string fileName) {
      var cacheFileName = CreateCacheFileName(fileName);

      // A cache file counts only when it is at least as new as the audio file it belongs to.
      if (!IsCacheFileValid(fileName, cacheFileName))
        return null;

			try {
				using (var fs = File.OpenRead(cacheFileName))
				using (var reader = new BinaryReader(fs)) {
					if (reader.ReadInt32() != CacheFileFormatMarker)
						throw new System.Runtime.Serialization.SerializationException("Unknown peak cache format.");
					var actualDuration = TimeSpan.FromTicks(reader.ReadInt64());
					var peakLength = reader.ReadDouble();
					int peakCount = reader.ReadInt32();
					// Rejects counts the remaining bytes cannot hold, at 16 bytes per peak, before
					// the array is allocated from the header.
					if (peakCount < 0 || peakCount > (fs.Length - fs.Position) / PeakValueSize)
						throw new System.Runtime.Serialization.SerializationException("Invalid peak count in cache file.");
					var peaks = new AudioPeakValues[peakCount];
					for (int i = 0; i < peakCount; i++)
						peaks[i] = new AudioPeakValues(reader.ReadDouble(), reader.ReadDouble());
					var result = new ReadAudioPeaksResult();
					result.Peaks.AddRange(peaks);
					result.ActualDuration = actualDuration;
					result.PeakLength = peakLength;
					result.Completed.OnCompleted();
					return result;
				}
			} catch (IOException) {
				// Ignore read errors of the cache - they don't matter.
				return null;
			} catch (UnauthorizedAccessException) {
        return null;
      } catch (System.Runtime.Serialization.SerializationException) {
        // Possibly files were saved and never completed serialization...
        File.Delete(cacheFileName);
        return null;
      }
    }

		public void MarkCacheFileAsStillValid(string fileName) {
			string cacheFileName = CreateCacheFileName(fileName);
			if (File.Exists(cacheFileName))
				File.SetLastWriteTimeUtc(cacheFileName, DateTime.UtcNow);
		}

    public void NotifySourceFileRename(string originalPath, string newPath) {
      string originalCacheName = this.CreateCacheFileName(originalPath);
      string newCacheFileName = this.CreateCacheFileName(newPath);
      try {
        // The cache name comes from a hash of the path, so after a rename the file must move or
        // the cache is lost.
        File.Move(originalCacheName, newCacheFileName);
      } catch (IOException) {
        // No error is logged - that's entirely expected as the file will likely not exist yet.
      }
    }

		public void CachePeaks(ReadAudioPeaksResult result, string fileName) {
      var cacheFileName = CreateCacheFileName(fileName);

      // Peaks from a cancelled read, or from one that never set its duration, are not written to
      // the cache.
      if (result.CancellationToken.IsCancellationRequested || !result.ActualDuration.HasValue)
        return;

			try {
				using (var fs = File.OpenWrite(cacheFileName)) {
					// OpenWrite does not truncate, so without this, the tail of a longer old file
					// would remain after the new data.
					fs.SetLength(0);
					var actualDuration = result.ActualDuration.Value;
					var peakLength = result.PeakLength;
					var peaks = result.Peaks.ToArray();
					using (var writer = new BinaryWriter(fs)) {
						writer.Write(CacheFileFormatMarker);
						writer.Write(actualDuration.Ticks);
						writer.Write(peakLength);
						writer.Write(peaks.Length);
						foreach (var peak in peaks) {
							writer.Write(peak.MinValue);
							writer.Write(peak.MaxValue);
						}
					}
				}
			} catch (UnauthorizedAccessException e) {
				Tracing.TraceHandledError(AudioEngineCategory.AudioPeakReader, e);
			} catch (IOException e) {
				Tracing.TraceHandledError(AudioEngineCategory.AudioPeakReader, e);
			}
		}

		private bool IsCacheFileValid(string fileName, string cacheFileName) {
			DateTime cacheTime = File.GetLastWriteTimeUtc(cacheFileName);
			DateTime fileTime = File.GetLastWriteTimeUtc(fileName);
			return File.Exists(cacheFileName) && cacheTime >= fileTime;
		}

		private string CreateCacheFileName(string fileName) {
			// The name is a hex MD5 hash of the full path, so the same file at another path gets a
			// separate cache file.
			string hashHex = fileName.GetHexMd5Hash();
			return Path.ChangeExtension(Path.Combine(_cachePath, hashHex), CacheFileExtension);
		}
	}
}
