// Stand-in for DirectShowLib (SampleGrabber, NullRenderer, AsyncReader, WMAsfReader): the stock
// DirectShow filters the program creates, as managed filters for the stand-in graph, plus the
// audio renderer behind the "Default DirectSound Device" (no sound device is reached: it consumes
// the audio in real time and keeps its volume).
using System;
using System.IO;
using DirectShowLib.Managed;

namespace DirectShowLib
{
    /// <summary>
    /// Passes the stream through unchanged and hands each buffer to the callback first. The input
    /// takes the media types that match the one set with SetMediaType (an empty GUID matches any).
    /// </summary>
    public class SampleGrabber : ManagedFilter, ISampleGrabber
    {
        private Guid _majorType;
        private Guid _subType;
        private Guid _formatType;
        private ISampleGrabberCB _callback;
        private int _callbackMethod;

        public SampleGrabber() : base("Sample Grabber", true, true)
        {
        }

        public int SetMediaType(AMMediaType pType)
        {
            if (pType == null)
                return HResults.E_POINTER;
            _majorType = pType.majorType;
            _subType = pType.subType;
            _formatType = pType.formatType;
            return HResults.S_OK;
        }

        public int GetConnectedMediaType(AMMediaType pType)
        {
            if (pType == null)
                return HResults.E_POINTER;
            var format = CurrentFormat;
            if (format == null)
                return HResults.VFW_E_NOT_CONNECTED;
            format.CopyTo(pType);
            return HResults.S_OK;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            if (WhichMethodToCallback != 0 && WhichMethodToCallback != 1)
                return HResults.E_INVALIDARG;
            _callback = pCallback;
            _callbackMethod = WhichMethodToCallback;
            return HResults.S_OK;
        }

        protected override bool CheckMediaType(AMMediaType mediaType)
        {
            return (_majorType == Guid.Empty || _majorType == mediaType.majorType) &&
                   (_subType == Guid.Empty || _subType == mediaType.subType) &&
                   (_formatType == Guid.Empty || _formatType == mediaType.formatType);
        }

        protected override void OnSample(IMediaSample sample)
        {
            var callback = _callback;
            if (callback == null)
                return;
            long start, end;
            sample.GetTime(out start, out end);
            double time = start / 10000000.0;
            try
            {
                if (_callbackMethod == 0)
                {
                    callback.SampleCB(time, sample);
                }
                else
                {
                    IntPtr buffer;
                    sample.GetPointer(out buffer);
                    callback.BufferCB(time, buffer, sample.GetActualDataLength());
                }
            }
            catch (Exception)
            {
                // Across the COM boundary a callback's exception becomes a failing HRESULT, which
                // the grabber ignores; the stream goes on.
            }
        }
    }

    /// <summary>
    /// Takes any stream and discards it.
    /// </summary>
    public class NullRenderer : ManagedFilter
    {
        public NullRenderer() : base("Null Renderer", true, false)
        {
        }

        protected override bool CheckMediaType(AMMediaType mediaType) => true;
    }

    internal sealed class AudioRenderer : ManagedFilter
    {
        public const string DefaultName = "Default DirectSound Device";

        public AudioRenderer() : base(DefaultName, true, false)
        {
        }

        /// <summary>
        /// Hundredths of a decibel, -10000 to 0.
        /// </summary>
        public int Volume { get; set; }
    }

    /// <summary>
    /// Reads a file's raw bytes and offers them as a byte stream, for a parser filter to decode.
    /// </summary>
    public class AsyncReader : ManagedFilter, IFileSourceFilter
    {
        private const int ChunkSize = 65536;
        private static readonly StreamFormat ByteStream = new StreamFormat { MajorType = MediaType.Stream, SubType = MediaSubType.Null };

        private string _fileName;
        private FileStream _stream;
        private byte[] _buffer;

        public AsyncReader() : base("File Source (Async.)", false, true)
        {
        }

        public int Load(string pszFileName, AMMediaType pmt)
        {
            if (!File.Exists(pszFileName))
                return HResults.FILE_NOT_FOUND;
            _fileName = pszFileName;
            return HResults.S_OK;
        }

        internal override StreamFormat CurrentFormat => _fileName == null ? null : ByteStream;

        internal override bool IsSource => true;

        internal override int SampleCapacity => ChunkSize;

        internal override void BeginStreaming(long startTicks)
        {
            _stream = File.OpenRead(_fileName);
            _buffer = new byte[ChunkSize];
        }

        internal override bool ReadSample(MediaSample sample)
        {
            int read = _stream.Read(_buffer, 0, _buffer.Length);
            if (read == 0)
                return false;
            sample.Fill(_buffer, read, 0, 0);
            return true;
        }

        internal override void EndStreaming()
        {
            _stream?.Dispose();
            _stream = null;
        }
    }

    /// <summary>
    /// The Windows Media (ASF) reader. No Windows Media decoder is available to the stand-in, so
    /// Load refuses every file as an unsupported stream.
    /// </summary>
    public class WMAsfReader : ManagedFilter, IFileSourceFilter
    {
        public WMAsfReader() : base("WM ASF Reader", false, true)
        {
        }

        public int Load(string pszFileName, AMMediaType pmt)
        {
            return File.Exists(pszFileName) ? HResults.VFW_E_UNSUPPORTED_STREAM : HResults.FILE_NOT_FOUND;
        }
    }
}
