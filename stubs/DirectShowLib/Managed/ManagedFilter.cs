// Stand-in for DirectShowLib: the base of every filter the stand-in graph can hold, in place of a
// COM filter. A filter has an input pin (index 0) and/or an output pin. While the graph runs, each
// buffer reaches OnSample on the streaming thread and then passes on to the next filter unchanged;
// a filter whose output is unconnected ends the chain, and one without output pin is a renderer,
// which waits for the buffer's time when the graph has a clock. Analysis filters derive from this
// class and read the buffers in OnSample.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DirectShowLib.Managed
{
    public abstract class ManagedFilter : IBaseFilter
    {
        private readonly IPin[] _pins;

        protected ManagedFilter(string name, bool hasInput, bool hasOutput)
        {
            Name = name;
            var pins = new List<IPin>();
            if (hasInput)
                pins.Add(InputPin = new ManagedPin(this, PinDirection.Input, "In"));
            if (hasOutput)
                pins.Add(OutputPin = new ManagedPin(this, PinDirection.Output, "Out"));
            _pins = pins.ToArray();
        }

        public string Name { get; }

        internal ManagedPin InputPin { get; }

        internal ManagedPin OutputPin { get; }

        internal FilterGraph Graph { get; set; }

        internal bool IsRenderer => OutputPin == null;

        /// <summary>
        /// The format reaching this filter: its input connection's, or for a source its own.
        /// </summary>
        internal virtual StreamFormat CurrentFormat => InputPin?.ConnectionFormat;

        internal StreamFormat OutputFormat => OutputPin == null ? null : CurrentFormat;

        /// <summary>
        /// The wave format of the audio reaching this filter, null until it is connected.
        /// </summary>
        protected WaveFormatEx Format => CurrentFormat?.Wave;

        public int EnumPins(out IEnumPins ppEnum)
        {
            ppEnum = new PinEnumerator(_pins);
            return HResults.S_OK;
        }

        /// <summary>
        /// Whether the input pin takes this media type. By default: PCM or IEEE float audio with a
        /// wave format.
        /// </summary>
        protected virtual bool CheckMediaType(AMMediaType mediaType)
        {
            return mediaType.majorType == MediaType.Audio && mediaType.formatType == FormatType.WaveEx &&
                   (mediaType.subType == MediaSubType.PCM || mediaType.subType == MediaSubType.IEEE_FLOAT);
        }

        /// <summary>
        /// Called on every filter of the graph before the stream starts, at Run or Pause from
        /// stopped and after each seek.
        /// </summary>
        protected virtual void OnStreamStarting()
        {
        }

        /// <summary>
        /// Called on the streaming thread for each buffer, before it goes downstream.
        /// </summary>
        protected virtual void OnSample(IMediaSample sample)
        {
        }

        /// <summary>
        /// Called on the streaming thread after the last buffer of the stream.
        /// </summary>
        protected virtual void OnEndOfStream()
        {
        }

        /// <summary>
        /// The buffer's samples as floats from -1 to 1, channels interleaved, for PCM of 8, 16, 24
        /// or 32 bits and IEEE float of 32 or 64 bits.
        /// </summary>
        protected static float[] ReadSamples(IMediaSample sample, WaveFormatEx format)
        {
            IntPtr pointer;
            sample.GetPointer(out pointer);
            var bytes = new byte[sample.GetActualDataLength()];
            Marshal.Copy(pointer, bytes, 0, bytes.Length);

            int bytesPerSample = format.wBitsPerSample / 8;
            var result = new float[bytes.Length / bytesPerSample];
            bool isFloat = format.wFormatTag == 3;
            for (int i = 0, offset = 0; i < result.Length; i++, offset += bytesPerSample)
            {
                switch (bytesPerSample)
                {
                    case 1:
                        result[i] = (bytes[offset] - 128) / 128f;
                        break;
                    case 2:
                        result[i] = BitConverter.ToInt16(bytes, offset) / 32768f;
                        break;
                    case 3:
                        result[i] = (bytes[offset] | bytes[offset + 1] << 8 | (sbyte)bytes[offset + 2] << 16) / 8388608f;
                        break;
                    case 4:
                        result[i] = isFloat ? BitConverter.ToSingle(bytes, offset) : BitConverter.ToInt32(bytes, offset) / 2147483648f;
                        break;
                    case 8:
                        result[i] = (float)BitConverter.ToDouble(bytes, offset);
                        break;
                    default:
                        throw new NotSupportedException($"{format.wBitsPerSample}-bit samples are not supported.");
                }
            }
            return result;
        }

        internal bool Accepts(StreamFormat format)
        {
            var mediaType = format.ToMediaType();
            try
            {
                return CheckMediaType(mediaType);
            }
            finally
            {
                DsUtils.FreeAMMediaType(mediaType);
            }
        }

        internal void StreamStarting() => OnStreamStarting();

        internal void Receive(MediaSample sample)
        {
            if (IsRenderer && !Graph.WaitToRender(sample.Start))
                return;
            OnSample(sample);
            Deliver(sample);
        }

        internal void Deliver(MediaSample sample)
        {
            var next = OutputPin?.Connected;
            if (next != null)
                next.Filter.Receive(sample);
            else
                Graph.SampleRendered(sample.End);
        }

        internal void EndOfStream()
        {
            if (IsRenderer && !Graph.WaitToRender(Graph.RenderedPosition))
                return;
            OnEndOfStream();
            DeliverEndOfStream();
        }

        internal void DeliverEndOfStream()
        {
            var next = OutputPin?.Connected;
            if (next != null)
                next.Filter.EndOfStream();
            else
                Graph.StreamEnded();
        }

        // What the graph asks of a source filter; other filters are no sources.
        internal virtual bool IsSource => false;

        internal virtual long DurationTicks => 0;

        internal virtual int SampleCapacity => 0;

        internal virtual void BeginStreaming(long startTicks)
        {
        }

        internal virtual bool ReadSample(MediaSample sample) => false;

        internal virtual void EndStreaming()
        {
        }

        public override string ToString() => Name;
    }
}
