// Stand-in for DirectShowLib (DsError): turns a failing HRESULT into an exception, naming the
// DirectShow codes the stand-in graph returns.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public static class DsError
    {
        private static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
        {
            { HResults.VFW_E_ALREADY_CONNECTED, "The pin is already connected." },
            { HResults.VFW_E_NOT_CONNECTED, "The pin is not connected." },
            { HResults.VFW_E_NO_ACCEPTABLE_TYPES, "The pin offers no media type to connect with." },
            { HResults.VFW_E_TYPE_NOT_ACCEPTED, "The media type is not accepted." },
            { HResults.VFW_E_NOT_IN_GRAPH, "The filter is not in this filter graph." },
            { HResults.VFW_E_NOT_STOPPED, "The operation needs the graph to be stopped." },
            { HResults.VFW_E_UNSUPPORTED_STREAM, "The file format is not supported." },
            { HResults.VFW_E_CANNOT_CONNECT, "No combination of filters could be found to make the connection." },
        };

        public static void ThrowExceptionForHR(int hr)
        {
            if (hr >= 0)
                return;
            string text;
            // Error text comes from this fixed table rather than from DirectShow's own error text
            // lookup, as DirectShowLib does it; codes outside the table go to
            // Marshal.ThrowExceptionForHR.
            if (Texts.TryGetValue(hr, out text))
                throw new COMException(text, hr);
            Marshal.ThrowExceptionForHR(hr);
            throw new COMException($"HRESULT 0x{hr:X8}", hr);
        }
    }

    internal static class HResults
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_POINTER = unchecked((int)0x80004003);
        public const int E_ABORT = unchecked((int)0x80004004);
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int FILE_NOT_FOUND = unchecked((int)0x80070002);
        public const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
        public const int VFW_E_NO_ACCEPTABLE_TYPES = unchecked((int)0x80040207);
        public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
        public const int VFW_E_NOT_IN_GRAPH = unchecked((int)0x8004020F);
        public const int VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217);
        public const int VFW_E_NOT_STOPPED = unchecked((int)0x80040224);
        public const int VFW_E_TYPE_NOT_ACCEPTED = unchecked((int)0x8004022A);
        public const int VFW_E_UNSUPPORTED_STREAM = unchecked((int)0x80040265);
    }
}
