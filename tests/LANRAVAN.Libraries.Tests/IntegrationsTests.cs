/*
 * Tests the external integrations against real local resources. A named pipe server receives paths
 * from the pipe client, the Mashup launcher is tried on a machine with no installation, and the
 * Ableton clip writer produces a gzip-compressed XML file that is then parsed back. Each test
 * checks the Result the integration returns, and the clip test also checks the values written
 * inside the clip.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using LANRAVAN.Integrations;
using LANRAVAN.Integrations.Ableton;
using LANRAVAN.Integrations.NamedPipes;
using Xunit;

namespace LANRAVAN.Libraries.Tests
{
    public class IntegrationsTests
    {
        [Fact]
        public async Task NamedPipesClientSendsPathsToListeningServer()
        {
            var pipeName = "lanravan-test-" + Guid.NewGuid().ToString("N");
            // The server accepts one inbound byte-stream connection. A GUID pipe name keeps
            // separate runs apart.
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var received = Task.Run(() =>
                {
                    server.WaitForConnection();
                    // ReadToEnd finishes only when the client closes its end, so the string it
                    // returns holds everything the client sent.
                    using (var reader = new StreamReader(server))
                        return reader.ReadToEnd();
                });

                var result = new NamedPipesClient(pipeName).TryToSendData(@"C:\Music\a.mp3", @"C:\Music\b.mp3");

                Assert.True(result.IsSuccess, result.Error);
                // If nothing arrives within 10 seconds, WhenAny returns the delay task and this
                // assertion fails, so the test never awaits a read that hangs.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(10))));
                // Each path is followed by "|", including the last one.
                Assert.Equal(@"C:\Music\a.mp3|C:\Music\b.mp3|", await received);
            }
        }

        [Fact]
        public void NamedPipesClientFailsWhenNoServerListens()
        {
            var client = new NamedPipesClient("lanravan-test-" + Guid.NewGuid().ToString("N"));

            var result = client.TryToSendData("a.mp3");

            Assert.True(result.IsFailure);
            // The error is the client's own PipeNotOpenError text, not an exception message.
            Assert.Equal(client.PipeNotOpenError, result.Error);
        }

        [Fact]
        public void MashupHelperReportsMissingInstallation()
        {
            // No Mashup registry key exists here, so no launch path is tried.
            var result = new MashupHelper(new ProcessHelper()).TryToLaunchMashup("a.mp3");

            Assert.True(result.IsFailure);
            Assert.Equal("Path not found", result.Error);
        }

        [Fact]
        public void AbletonClipIsWrittenBesideTheSoundFileAndReadsBack()
        {
            var folder = Path.Combine(Path.GetTempPath(), "alc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var soundFile = Path.Combine(folder, "Drums.wav");

                // The name contains &, and both quote characters must survive XML escaping. The
                // odd sample rate 44100.9 shows how fractional rates are handled.
                var result = ALCHelper.WriteALCFile("Kick & \"Snare\"", soundFile, 8.0, 16.0, 120, 44100.9, 3);

                Assert.True(result.IsSuccess, result.Error);
                // The clip takes the sound file's name with an .alc extension and is written in
                // the same folder.
                Assert.Equal(Path.Combine(folder, "Drums.alc"), result.Value);

                XDocument clip;
                using (var file = File.OpenRead(result.Value))
                using (var gzip = new GZipStream(file, CompressionMode.Decompress))
                    clip = XDocument.Load(gzip);

                var audioClip = clip.Descendants("AudioClip").Single();
                string Value(string element) => audioClip.Descendants(element).First().Attribute("Value").Value;
                Assert.Equal("Kick & \"Snare\"", Value("Name"));
                Assert.Equal("Drums.wav", audioClip.Descendants("FileRef").Single().Element("Name").Attribute("Value").Value);
                // 44100.9 is stored as 44100, and the duration 8 × 44100.9 = 352807.2 is stored as
                // 352807, so both values are truncated rather than rounded.
                Assert.Equal("44100", Value("DefaultSampleRate"));
                Assert.Equal("352807", Value("DefaultDuration"));
                Assert.Equal("16", Value("LoopEnd"));
                Assert.Equal("3", Value("ColorIndex"));

                var markers = clip.Descendants("WarpMarker")
                    .Select(m => (Sec: m.Attribute("SecTime").Value, Beat: m.Attribute("BeatTime").Value))
                    .ToArray();
                // Each marker pairs seconds with beats at 2 beats per second: 0.0625 beats sits at
                // 0.03125 s, and 16 beats sits at 8 s.
                Assert.Equal(new[] { ("0", "0"), ("0.03125", "0.0625"), ("8", "16") }, markers);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AbletonClipForPathWithoutFolderIsAFailedResult()
        {
            // The path root, such as a drive root, has no file name and no parent folder to write
            // beside, so the writer reports a failure instead of throwing.
            var result = ALCHelper.WriteALCFile("x", Path.GetPathRoot(Path.GetTempPath()), 1, 2, 120, 44100, 0);

            Assert.True(result.IsFailure);
        }
    }
}
