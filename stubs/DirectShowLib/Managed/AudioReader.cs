// Stand-in for DirectShowLib: the decoders behind the file source, in place of DirectShow's wave
// parser and MP3 decoder. WAV files (PCM 8/16/24/32-bit, IEEE float 32/64-bit, also in the
// extensible format) are read with a small RIFF reader; MP3 files are decoded by NLayer to 32-bit
// float.
using System;
using System.IO;
using System.Text;
using NLayer;

namespace DirectShowLib.Managed
{
    /// <summary>
    /// Chooses and runs a decoder for an audio file by first reading its first 12 bytes: a
    /// RIFF/WAVE header picks WaveReader, and otherwise an ID3 tag, MPEG frame-sync bits or a .mp3
    /// extension picks Mp3Reader, each only when the allowed formats include it; anything else
    /// gives null. Both readers set Format and DurationTicks when opened. Seek returns the frame it
    /// reached, and Read fills a byte buffer with whole frames and gives 0 at the end. WaveReader
    /// walks the RIFF chunks and recomputes block alignment and byte rate from the channel count
    /// and bit depth. Mp3Reader copies NLayer's float samples into the byte buffer.
    /// </summary>
    [Flags]
    public enum AudioFileFormats
    {
        Wave = 1,
        Mp3 = 2
    }

    internal abstract class AudioReader : IDisposable
    {
        public const int FramesPerBuffer = 4096;

        public WaveFormatEx Format { get; protected set; }

        public long DurationTicks { get; protected set; }

        public int BufferSize => FramesPerBuffer * Format.nBlockAlign;

        /// <summary>
        /// Moves to a time in reference units (100 ns) and returns the frame reached.
        /// </summary>
        public abstract long Seek(long ticks);

        /// <summary>
        /// Reads whole frames into the buffer and returns the bytes read, 0 at the end.
        /// </summary>
        public abstract int Read(byte[] buffer);

        public abstract void Dispose();

        /// <summary>
        /// Opens the file with the first decoder of the allowed formats that recognises it, or
        /// returns null.
        /// </summary>
        public static AudioReader Open(string fileName, AudioFileFormats formats)
        {
            var header = new byte[12];
            using (var stream = File.OpenRead(fileName))
                stream.Read(header, 0, header.Length);

            if ((formats & AudioFileFormats.Wave) != 0 && Encoding.ASCII.GetString(header, 0, 4) == "RIFF" && Encoding.ASCII.GetString(header, 8, 4) == "WAVE")
                return WaveReader.Open(fileName);

            bool looksLikeMp3 = Encoding.ASCII.GetString(header, 0, 3) == "ID3" || (header[0] == 0xFF && (header[1] & 0xE0) == 0xE0) ||
                                string.Equals(Path.GetExtension(fileName), ".mp3", StringComparison.OrdinalIgnoreCase);
            if ((formats & AudioFileFormats.Mp3) != 0 && looksLikeMp3)
                return Mp3Reader.Open(fileName);

            return null;
        }

        protected static long FramesToTicks(long frames, int sampleRate) => frames * 10000000L / sampleRate;

        protected static long TicksToFrames(long ticks, int sampleRate) => ticks * sampleRate / 10000000L;
    }

    internal sealed class WaveReader : AudioReader
    {
        private const short WaveFormatPcm = 1;
        private const short WaveFormatIeeeFloat = 3;
        private const ushort WaveFormatExtensible = 0xFFFE;

        private readonly FileStream _stream;
        private long _dataOffset;
        private long _dataLength;

        private WaveReader(string fileName)
        {
            _stream = File.OpenRead(fileName);
        }

        public static WaveReader Open(string fileName)
        {
            var reader = new WaveReader(fileName);
            try
            {
                if (reader.ReadHeader())
                    return reader;
            }
            catch (EndOfStreamException)
            {
                // A truncated header: not a readable wave file.
            }
            reader.Dispose();
            return null;
        }

        private bool ReadHeader()
        {
            var binary = new BinaryReader(_stream);
            _stream.Position = 12;
            WaveFormatEx format = null;
            while (_stream.Position + 8 <= _stream.Length)
            {
                var id = Encoding.ASCII.GetString(binary.ReadBytes(4));
                long size = binary.ReadUInt32();
                long next = _stream.Position + size + (size & 1);
                if (id == "fmt " && size >= 16)
                {
                    ushort tag = binary.ReadUInt16();
                    format = new WaveFormatEx
                    {
                        nChannels = binary.ReadInt16(),
                        nSamplesPerSec = binary.ReadInt32(),
                        nAvgBytesPerSec = binary.ReadInt32(),
                        nBlockAlign = binary.ReadInt16(),
                        wBitsPerSample = binary.ReadInt16()
                    };
                    if (tag == WaveFormatExtensible && size >= 40)
                    {
                        binary.ReadBytes(8); // cbSize, valid bits, channel mask
                        tag = binary.ReadUInt16(); // the sub-format GUID starts with the plain format tag
                    }
                    format.wFormatTag = (short)tag;
                }
                else if (id == "data" && format != null)
                {
                    _dataOffset = _stream.Position;
                    _dataLength = Math.Min(size, _stream.Length - _dataOffset);
                    break;
                }
                _stream.Position = next;
            }

            if (format == null || _dataOffset == 0 || format.nChannels < 1 || format.nSamplesPerSec < 1)
                return false;
            bool supported = format.wFormatTag == WaveFormatPcm && (format.wBitsPerSample == 8 || format.wBitsPerSample == 16 || format.wBitsPerSample == 24 || format.wBitsPerSample == 32) ||
                             format.wFormatTag == WaveFormatIeeeFloat && (format.wBitsPerSample == 32 || format.wBitsPerSample == 64);
            if (!supported)
                return false;

            format.nBlockAlign = (short)(format.nChannels * format.wBitsPerSample / 8);
            format.nAvgBytesPerSec = format.nSamplesPerSec * format.nBlockAlign;
            Format = format;
            _dataLength -= _dataLength % format.nBlockAlign;
            DurationTicks = FramesToTicks(_dataLength / format.nBlockAlign, format.nSamplesPerSec);
            _stream.Position = _dataOffset;
            return true;
        }

        public override long Seek(long ticks)
        {
            long frame = Math.Min(TicksToFrames(Math.Max(ticks, 0), Format.nSamplesPerSec), _dataLength / Format.nBlockAlign);
            _stream.Position = _dataOffset + frame * Format.nBlockAlign;
            return frame;
        }

        public override int Read(byte[] buffer)
        {
            long remaining = _dataOffset + _dataLength - _stream.Position;
            int wanted = (int)Math.Min(buffer.Length - buffer.Length % Format.nBlockAlign, remaining);
            int read = 0;
            while (read < wanted)
            {
                int n = _stream.Read(buffer, read, wanted - read);
                if (n == 0)
                    break;
                read += n;
            }
            return read - read % Format.nBlockAlign;
        }

        public override void Dispose() => _stream.Dispose();
    }

    internal sealed class Mp3Reader : AudioReader
    {
        private readonly MpegFile _file;
        private float[] _floats = new float[0];

        private Mp3Reader(MpegFile file)
        {
            _file = file;
            Format = new WaveFormatEx
            {
                wFormatTag = 3,
                nChannels = (short)file.Channels,
                nSamplesPerSec = file.SampleRate,
                wBitsPerSample = 32,
                nBlockAlign = (short)(file.Channels * 4),
                nAvgBytesPerSec = file.SampleRate * file.Channels * 4
            };
            DurationTicks = file.Duration.Ticks;
        }

        public static Mp3Reader Open(string fileName)
        {
            MpegFile file = null;
            try
            {
                file = new MpegFile(fileName);
                if (file.SampleRate > 0 && file.Channels > 0)
                    return new Mp3Reader(file);
            }
            catch (Exception exception) when (!(exception is IOException || exception is UnauthorizedAccessException))
            {
                // Not an MPEG audio stream NLayer can decode.
            }
            file?.Dispose();
            return null;
        }

        public override long Seek(long ticks)
        {
            if (ticks > 0 && _file.CanSeek)
                _file.Time = TimeSpan.FromTicks(Math.Min(ticks, DurationTicks));
            return TicksToFrames(_file.Time.Ticks, Format.nSamplesPerSec);
        }

        public override int Read(byte[] buffer)
        {
            int wanted = buffer.Length / Format.nBlockAlign * Format.nChannels;
            if (_floats.Length < wanted)
                _floats = new float[wanted];
            int read = _file.ReadSamples(_floats, 0, wanted);
            read -= read % Format.nChannels;
            Buffer.BlockCopy(_floats, 0, buffer, 0, read * 4);
            return read * 4;
        }

        public override void Dispose() => _file.Dispose();
    }
}
