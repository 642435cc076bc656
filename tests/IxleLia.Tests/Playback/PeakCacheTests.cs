/*
 * Tests that AudioPeakCache stores the peaks of a read that finished and skips one whose token was
 * cancelled. It also checks that CachingAudioPeakReader serves the stored peaks, duration and peak
 * length for a cached file. The folder is created in the constructor and removed in Dispose, so
 * each test instance works in its own directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using IxleLia.Audio;
using Xunit;

namespace IxleLia.Tests.Playback
{
    public class PeakCacheTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ixlelia-peaks-" + Guid.NewGuid().ToString("N"));

        public PeakCacheTests()
        {
            Directory.CreateDirectory(_folder);
        }

        [Fact]
        public void A_finished_read_is_served_from_the_cache_and_a_cancelled_one_is_not_stored()
        {
            // One-second WAV files, so each cached path names a real audio file.
            var song = TestWave.Write(Path.Combine(_folder, "song.wav"), 1);
            var other = TestWave.Write(Path.Combine(_folder, "other.wav"), 1);
            var cache = new AudioPeakCache(_folder);
            var finished = CreateResult();
            var cancelled = CreateResult();
            // The token is cancelled before caching, which marks this read as not finished.
            cancelled.CancellationToken.Cancel();

            cache.CachePeaks(finished, song);
            cache.CachePeaks(cancelled, other);

            var served = new CachingAudioPeakReader(cache).ReadPeaks(song, AudioPlayerEngine.NumberOfPeaksDisplayedInWaveForm);
            Assert.Equal(finished.Peaks.Select(p => Tuple.Create(p.MinValue, p.MaxValue)), served.Peaks.Select(p => Tuple.Create(p.MinValue, p.MaxValue)));
            Assert.Equal(TimeSpan.FromSeconds(1), served.ActualDuration);
            Assert.Equal(finished.PeakLength, served.PeakLength);
            // A read served from the cache has nothing left to load, so its Completed sequence
            // ends without any element.
            Assert.True(served.Completed.IsEmpty().Wait());
            Assert.Null(cache.GetCachedAudioPeaks(other));
        }

        private static ReadAudioPeaksResult CreateResult()
        {
            // The two peaks do not cover the one-second duration; the values only need to come
            // back unchanged.
            var result = new ReadAudioPeaksResult { PeakLength = 0.25, ActualDuration = TimeSpan.FromSeconds(1) };
            result.Peaks.Add(new AudioPeakValues(-0.5, 0.5));
            result.Peaks.Add(new AudioPeakValues(-0.1, 0.2));
            return result;
        }

        public void Dispose()
        {
            // An IOException on cleanup is ignored, so a folder still in use does not fail the
            // test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
