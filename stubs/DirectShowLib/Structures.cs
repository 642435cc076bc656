// Stand-in for DirectShowLib: the media type, wave format and pin info structures, and the
// nullable long/GUID wrappers the seeking calls take.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    /// <summary>
    /// A media type. formatPtr points to unmanaged memory (CoTaskMem) holding formatSize bytes,
    /// here a WaveFormatEx; DsUtils.FreeAMMediaType frees it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public Guid formatType;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormatEx
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }

    public struct PinInfo
    {
        public IBaseFilter filter;
        public PinDirection dir;
        public string name;
    }

    /// <summary>
    /// A long that may be passed as null.
    /// </summary>
    public class DsLong
    {
        private readonly long _value;

        public DsLong(long value)
        {
            _value = value;
        }

        public long ToInt64() => _value;

        public static implicit operator DsLong(long value) => new DsLong(value);

        public static implicit operator long(DsLong value) => value._value;
    }

    /// <summary>
    /// A GUID that may be passed as null.
    /// </summary>
    public class DsGuid
    {
        private readonly Guid _value;

        public DsGuid(Guid value)
        {
            _value = value;
        }

        public Guid ToGuid() => _value;

        public static implicit operator DsGuid(Guid value) => new DsGuid(value);

        public static implicit operator Guid(DsGuid value) => value._value;
    }
}
