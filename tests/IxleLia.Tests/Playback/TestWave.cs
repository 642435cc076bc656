/*
 * Produces repeatable audio for the playback tests. The fixed Random seed makes every call with
 * the same arguments write the same bytes.
 */
using System;
using System.IO;

namespace IxleLia.Tests.Playback
{
    /// <summary>
    /// Writes a 16-bit mono PCM WAV file: quiet noise, with a loud burst starting at each of the
    /// given times.
    /// </summary>
    internal static class TestWave
    {
        public const int SampleRate = 22050;

        public static string Write(string path, double seconds, params double[] burstTimes)
        {
            var random = new Random(1);
            // Example: 40 s at 22050 Hz gives 882000 samples.
            int count = (int)(seconds * SampleRate);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new[] { 'R', 'I', 'F', 'F' });
                // The RIFF size is the 36 header bytes after this field plus 2 bytes per sample;
                // for 40 s that is 36 + 1764000 = 1764036.
                writer.Write(36 + count * 2);
                writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SampleRate);
                // The byte rate is 2 bytes per mono 16-bit sample, so 44100 bytes a second.
                writer.Write(SampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(new[] { 'd', 'a', 't', 'a' });
                writer.Write(count * 2);
                for (int i = 0; i < count; i++)
                {
                    double time = (double)i / SampleRate;
                    // Each burst lasts 2 s from its start, so a burst at 8 covers [8, 10).
                    bool loud = Array.Exists(burstTimes, t => time >= t && time < t + 2);
                    double amplitude = loud ? 0.8 : 0.01;
                    // The random factor lies in [-1, 1), so loud samples reach about ±26213 and
                    // quiet ones about ±327.
                    writer.Write((short)(amplitude * short.MaxValue * (random.NextDouble() * 2 - 1)));
                }
            }
            return path;
        }
    }
}
