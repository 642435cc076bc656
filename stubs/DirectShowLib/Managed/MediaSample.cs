// Stand-in for DirectShowLib: one buffer of stream data in unmanaged memory, with its start and
// end in reference time. A source reuses one sample for its whole stream.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib.Managed
{
    internal sealed class MediaSample : IMediaSample, IDisposable
    {
        private IntPtr _buffer;
        private int _length;
        private long _start;
        private long _end;

        public MediaSample(int capacity)
        {
            Capacity = capacity;
            _buffer = Marshal.AllocHGlobal(Math.Max(capacity, 1));
        }

        public int Capacity { get; }

        public long Start => _start;

        public long End => _end;

        public void Fill(byte[] data, int count, long start, long end)
        {
            Marshal.Copy(data, 0, _buffer, count);
            _length = count;
            _start = start;
            _end = end;
        }

        public int GetPointer(out IntPtr ppBuffer)
        {
            ppBuffer = _buffer;
            return HResults.S_OK;
        }

        public int GetActualDataLength() => _length;

        public int GetTime(out long pTimeStart, out long pTimeEnd)
        {
            pTimeStart = _start;
            pTimeEnd = _end;
            return HResults.S_OK;
        }

        public void Dispose()
        {
            if (_buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(_buffer);
            _buffer = IntPtr.Zero;
        }
    }
}
