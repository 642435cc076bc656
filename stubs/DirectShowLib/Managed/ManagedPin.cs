// Stand-in for DirectShowLib: a pin of a managed filter. An output pin offers its filter's current
// format; a connection stores the agreed format on both pins.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib.Managed
{
    internal sealed class ManagedPin : IPin
    {
        public ManagedPin(ManagedFilter filter, PinDirection direction, string name)
        {
            Filter = filter;
            Direction = direction;
            Name = name;
        }

        public ManagedFilter Filter { get; }

        public PinDirection Direction { get; }

        public string Name { get; }

        public ManagedPin Connected { get; set; }

        public StreamFormat ConnectionFormat { get; set; }

        public int ConnectedTo(out IPin ppPin)
        {
            ppPin = Connected;
            return Connected == null ? HResults.VFW_E_NOT_CONNECTED : HResults.S_OK;
        }

        public int QueryPinInfo(out PinInfo pInfo)
        {
            pInfo = new PinInfo { filter = Filter, dir = Direction, name = Name };
            return HResults.S_OK;
        }

        public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
        {
            var format = Direction == PinDirection.Output ? Filter.OutputFormat : null;
            ppEnum = new MediaTypeEnumerator(format == null ? new StreamFormat[0] : new[] { format });
            return HResults.S_OK;
        }
    }

    internal sealed class PinEnumerator : IEnumPins
    {
        private readonly IPin[] _pins;
        private int _next;

        public PinEnumerator(IPin[] pins)
        {
            _pins = pins;
        }

        /// <summary>
        /// Unlike DirectShow, which gives E_POINTER when pcFetched is null and more than one pin is
        /// asked for, this Next accepts a null pcFetched for any count.
        /// </summary>
        public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched)
        {
            int fetched = 0;
            while (fetched < cPins && _next < _pins.Length)
                ppPins[fetched++] = _pins[_next++];
            if (pcFetched != IntPtr.Zero)
                Marshal.WriteInt32(pcFetched, fetched);
            return fetched == cPins ? HResults.S_OK : HResults.S_FALSE;
        }
    }

    internal sealed class MediaTypeEnumerator : IEnumMediaTypes
    {
        private readonly StreamFormat[] _formats;
        private int _next;

        public MediaTypeEnumerator(StreamFormat[] formats)
        {
            _formats = formats;
        }

        /// <summary>
        /// Each media type handed out owns a new format block for the caller to free.
        /// </summary>
        public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched)
        {
            int fetched = 0;
            while (fetched < cMediaTypes && _next < _formats.Length)
                ppMediaTypes[fetched++] = _formats[_next++].ToMediaType();
            if (pcFetched != IntPtr.Zero)
                Marshal.WriteInt32(pcFetched, fetched);
            return fetched == cMediaTypes ? HResults.S_OK : HResults.S_FALSE;
        }
    }
}
