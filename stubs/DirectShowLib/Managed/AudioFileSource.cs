// Stand-in for DirectShowLib: a file source filter that decodes the file itself and offers PCM
// (or IEEE float) audio on its one output pin, in place of DirectShow's source, parser and decoder
// chain. The graph's AddSourceFilter uses it for WAV and MP3 files; a program-specific source
// filter can derive from it and narrow the formats it accepts. The file is opened only to read its
// format in Load and while the graph streams.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DirectShowLib.Managed
{
    public class AudioFileSource : ManagedFilter, IFileSourceFilter
    {
        private readonly AudioFileFormats _formats;
        private string _fileName;
        private StreamFormat _format;
        private long _duration;
        private AudioReader _reader;
        private byte[] _buffer;
        private long _frame;

        public AudioFileSource() : this("File Source", AudioFileFormats.Wave | AudioFileFormats.Mp3)
        {
        }

        protected AudioFileSource(string name, AudioFileFormats formats) : base(name, false, true)
        {
            _formats = formats;
        }

        /// <summary>
        /// Returns S_OK, a file-not-found or access HRESULT, or VFW_E_UNSUPPORTED_STREAM for a file
        /// none of the allowed decoders reads.
        /// </summary>
        public virtual int Load(string pszFileName, AMMediaType pmt)
        {
            if (_fileName != null)
                return HResults.E_UNEXPECTED;
            if (!File.Exists(pszFileName))
                return HResults.FILE_NOT_FOUND;
            try
            {
                using (var reader = AudioReader.Open(pszFileName, _formats))
                {
                    if (reader == null)
                        return HResults.VFW_E_UNSUPPORTED_STREAM;
                    _format = StreamFormat.FromWave(reader.Format);
                    _duration = reader.DurationTicks;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return Marshal.GetHRForException(exception);
            }
            _fileName = pszFileName;
            return HResults.S_OK;
        }

        internal override StreamFormat CurrentFormat => _format;

        internal override bool IsSource => true;

        internal override long DurationTicks => _duration;

        internal override int SampleCapacity => AudioReader.FramesPerBuffer * _format.Wave.nBlockAlign;

        internal override void BeginStreaming(long startTicks)
        {
            _reader = AudioReader.Open(_fileName, _formats) ?? throw new InvalidDataException("The file can no longer be decoded: " + _fileName);
            _buffer = new byte[SampleCapacity];
            _frame = _reader.Seek(startTicks);
        }

        internal override bool ReadSample(MediaSample sample)
        {
            int read = _reader.Read(_buffer);
            if (read == 0)
                return false;
            var wave = _format.Wave;
            long frames = read / wave.nBlockAlign;
            sample.Fill(_buffer, read, _frame * 10000000L / wave.nSamplesPerSec, (_frame + frames) * 10000000L / wave.nSamplesPerSec);
            _frame += frames;
            return true;
        }

        internal override void EndStreaming()
        {
            _reader?.Dispose();
            _reader = null;
        }
    }
}
