using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using IxleLia.Audio;
using IxleLia.Audio.Tagging;
using IxleLia.Framework;
using IxleLia.Services;
using IxleLia.UI;

namespace IxleLia.Tests.Tagging
{
    /// <summary>
    /// Tiny audio files made here (a few MPEG frames, a FLAC stream header, a WAV and an AIFF with
    /// a few hundred bytes of silence), settings held in memory, and the tag manager built over
    /// them as the container would build it.
    /// </summary>
    public abstract class TaggingFixture : IDisposable
    {
        protected TaggingFixture()
        {
            // A GUID in the folder name keeps test instances that run in parallel from sharing
            // files.
            Root = Path.Combine(Path.GetTempPath(), "ixlelia-tagging-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Settings = SettingsStub.Create();
            var algorithmVersions = new AlgorithmVersionService(Settings);
            // A single factory instance serves both the manager and Read, so the tests read tags
            // through the same manipulator the manager wrote with.
            Factory = new TagManipulatorFactory(new ProprietaryStringFrame(algorithmVersions), new ProprietaryBytesFrame(algorithmVersions));
            Manager = new AudioFileTagManager(Settings, new TempoPresenter(), new PeakCache(), null, null, null, null, Factory, new Messenger());
        }

        protected string Root { get; }

        protected ISettingsProvider Settings { get; }

        protected TagManipulatorFactory Factory { get; }

        protected AudioFileTagManager Manager { get; }

        public void Dispose()
        {
            // The delete is recursive, so files a test renamed inside Root are removed as well.
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// The TagLib file is disposed when this method returns, so the read delegate must produce
        /// a finished value, not something that still refers to the open file.
        /// </summary>
        protected T Read<T>(string path, Func<TagManipulator, T> read)
        {
            using (var file = TagLib.File.Create(path))
            {
                return read(Factory.GetFor(file));
            }
        }

        /// <summary>
        /// The extension match is case-sensitive: "song.MP3" or an unknown extension throws
        /// ArgumentException, and no file is written.
        /// </summary>
        protected string CreateAudioFile(string name)
        {
            var path = Path.Combine(Root, name);
            switch (Path.GetExtension(name))
            {
                case ".mp3": File.WriteAllBytes(path, Mp3()); break;
                case ".flac": File.WriteAllBytes(path, Flac()); break;
                case ".wav": File.WriteAllBytes(path, Wav()); break;
                case ".aiff": File.WriteAllBytes(path, Aiff()); break;
                default: throw new ArgumentException(name);
            }

            return path;
        }

        private static byte[] Mp3()
        {
            // MPEG-1 layer III, 128 kbit/s, 44.1 kHz: 417-byte frames.
            var data = new List<byte>();
            // Eight frames of 417 bytes make a 3336-byte file. Only the four header bytes of each
            // frame are set, and the rest of the frame is zero.
            for (int i = 0; i < 8; i++)
            {
                var frame = new byte[417];
                frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
                data.AddRange(frame);
            }

            return data.ToArray();
        }

        private static byte[] Flac()
        {
            var data = new List<byte>(Encoding.ASCII.GetBytes("fLaC"));
            // This is the STREAMINFO block header as the FLAC layout defines it: the last-block
            // flag is clear, the type is 0, and the length is 34 bytes.
            data.AddRange(new byte[] { 0x00, 0x00, 0x00, 34 });
            data.AddRange(new byte[] { 0x10, 0x00, 0x10, 0x00, 0, 0, 0, 0, 0, 0 });
            // The 64-bit word packs the sample rate, the channel count minus one, the bits per
            // sample minus one, and the total sample count into STREAMINFO's bit fields. The loop
            // that follows writes it most significant byte first.
            ulong info = (44100UL << 44) | (1UL << 41) | (15UL << 36) | 4410UL;
            for (int shift = 56; shift >= 0; shift -= 8)
                data.Add((byte)(info >> shift));
            // These 16 zero bytes fill STREAMINFO's MD5 signature field, which brings the block to
            // its stated 34 bytes.
            data.AddRange(new byte[16]);
            // An empty Vorbis comment block, the last metadata block.
            var vendor = Encoding.ASCII.GetBytes("test");
            // The block length is 12: a 4-byte vendor length, 4 vendor bytes, and a 4-byte comment
            // count of zero.
            data.AddRange(new byte[] { 0x84, 0x00, 0x00, (byte)(4 + vendor.Length + 4) });
            // BitConverter uses the machine's byte order. That is little-endian on x86 and x64,
            // which is the order Vorbis comment lengths use.
            data.AddRange(BitConverter.GetBytes(vendor.Length));
            data.AddRange(vendor);
            data.AddRange(BitConverter.GetBytes(0));
            data.AddRange(new byte[] { 0xFF, 0xF8, 0x69, 0x08, 0x00, 0x00 });
            data.AddRange(new byte[200]);
            return data.ToArray();
        }

        private static byte[] Wav()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after this field: 4 bytes for "WAVE", 24 for the fmt
            // chunk and 8 for the data header make 36, plus 400 bytes of samples.
            writer.Write(36 + 400);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)2);
            writer.Write(44100);
            // The byte rate is 44100 × 4 = 176400, since each frame holds 2 channels of 16 bits.
            // The block align of 4 on the next line is that same frame size.
            writer.Write(176400);
            writer.Write((short)4);
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(400);
            writer.Write(new byte[400]);
            return stream.ToArray();
        }

        private static byte[] Aiff()
        {
            var data = new List<byte>(Encoding.ASCII.GetBytes("FORM"));
            // The FORM size is 446: 4 for "AIFF", 8 + 18 for COMM, and 8 + 8 + 400 for the SSND
            // header, its offset and block-size words, and the samples.
            data.AddRange(BigEndian(4 + 8 + 18 + 8 + 8 + 400));
            data.AddRange(Encoding.ASCII.GetBytes("AIFFCOMM"));
            data.AddRange(BigEndian(18));
            data.AddRange(new byte[] { 0, 2 });
            // 100 sample frames × 2 channels × 2 bytes each matches the 400 bytes of sound data.
            data.AddRange(BigEndian(100));
            data.AddRange(new byte[] { 0, 16 });
            data.AddRange(new byte[] { 0x40, 0x0E, 0xAC, 0x44, 0, 0, 0, 0, 0, 0 });
            data.AddRange(Encoding.ASCII.GetBytes("SSND"));
            data.AddRange(BigEndian(8 + 400));
            // Eight zero bytes set SSND's offset and block size to 0, and then come the 400 silent
            // data bytes.
            data.AddRange(new byte[8 + 400]);
            return data.ToArray();
        }

        private static byte[] BigEndian(int value)
        {
            // Casting to byte keeps the low 8 bits of each shift, so 446 becomes 0, 0, 1, 190.
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// AsNumber passes the tempo through unchanged. The string forms round with Math.Round's
        /// default to-even rule and format with the current culture, so 127.6 gives "128", and a
        /// null tempo gives an empty string.
        /// </summary>
        private class TempoPresenter : ITempoPresenter
        {
            public double AsNumber(double actualTempo) => actualTempo;

            public string AsString(double? actualTempo) => actualTempo.HasValue ? Math.Round(actualTempo.Value).ToString() : string.Empty;

            public string AsRoundedString(double actualTempo) => Math.Round(actualTempo).ToString();
        }

        /// <summary>
        /// Nothing is ever cached: every lookup returns null and every other call does nothing.
        /// </summary>
        private class PeakCache : IAudioPeakCache
        {
            public ReadAudioPeaksResult GetCachedAudioPeaks(string fileName) => null;

            public void CachePeaks(ReadAudioPeaksResult result, string fileName)
            {
            }

            public void MarkCacheFileAsStillValid(string fileName)
            {
            }

            public void NotifySourceFileRename(string originalPath, string newPath)
            {
            }
        }
    }

    /// <summary>
    /// Settings kept in a dictionary: each property reads what was set, else its type's default.
    /// </summary>
    public class SettingsStub : RealProxy
    {
        /// <summary>
        /// Keys are property names without the "get_" or "set_" accessor prefix, so a setter and
        /// its getter share one entry.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private SettingsStub() : base(typeof(ISettingsProvider))
        {
        }

        /// <summary>
        /// Callers get a transparent proxy cast to ISettingsProvider. Every member call on it is
        /// routed to Invoke below.
        /// </summary>
        public static ISettingsProvider Create() => (ISettingsProvider)new SettingsStub().GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var method = (System.Reflection.MethodInfo)call.MethodBase;
            object result = null;
            // A setter stores its single argument, and a later set of the same property replaces
            // it.
            if (method.Name.StartsWith("set_"))
            {
                _values[method.Name.Substring(4)] = call.InArgs[0];
            }
            else if (method.Name.StartsWith("get_") && !_values.TryGetValue(method.Name.Substring(4), out result))
            {
                // A property that was never set reads as its type's default: false, 0 or the first
                // enum value for value types, and null for all others. A call that is neither a
                // getter nor a setter also returns null.
                result = method.ReturnType.IsValueType ? Activator.CreateInstance(method.ReturnType) : null;
            }

            // The reply has no out arguments and reuses the call's context, so the proxy hands
            // result straight back to the caller.
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
