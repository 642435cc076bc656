/*
 * Serves waveform peaks from a cache when one is stored for the file; otherwise it starts a read
 * and stores the result under the file name.
 */
using System.Reactive.Linq;
using System;

namespace IxleLia.Audio
{
	[Serializable]
	internal class CachedAudioFileData
	{
		public AudioPeakValues[] Peaks { get; set; }

		public TimeSpan ActualDuration { get; set; }

		public double PeakLength { get; set; }
	}

	public class CachingAudioPeakReader : IAudioPeakReader
	{
		private readonly AudioPeakReader _audioPeakReader;
		private readonly IAudioPeakCache _cache;

		public CachingAudioPeakReader(IAudioPeakCache cache)
		{
			_cache = cache;
			_audioPeakReader = new AudioPeakReader();
		}

		public ReadAudioPeaksResult ReadPeaks(string fileName, int requiredNumberOfPeaks)
		{
			var cachedPeaks = _cache.GetCachedAudioPeaks(fileName);
			if (cachedPeaks != null)
			{
				return cachedPeaks;
			}

			var result = _audioPeakReader.ReadPeaks(fileName, requiredNumberOfPeaks);
			// The result is returned at once but cached only when its Completed sequence finishes,
			// so an unfinished read is never stored.
			result.Completed.Subscribe(a => { },
				() => { _cache.CachePeaks(result, fileName); });

			return result;
		}
	}
}
