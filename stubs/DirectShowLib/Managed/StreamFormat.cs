// Stand-in for DirectShowLib: the format of a stream between two pins (GUIDs plus, for audio, the
// wave format), and its conversion into an AMMediaType with an unmanaged format block.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib.Managed
{
    internal sealed class StreamFormat
    {
        public Guid MajorType;
        public Guid SubType;
        public Guid FormatType;
        public WaveFormatEx Wave;

        public static StreamFormat FromWave(WaveFormatEx wave)
        {
            return new StreamFormat
            {
                MajorType = MediaType.Audio,
                SubType = wave.wFormatTag == 3 ? MediaSubType.IEEE_FLOAT : MediaSubType.PCM,
                FormatType = DirectShowLib.FormatType.WaveEx,
                Wave = wave
            };
        }

        /// <summary>
        /// Fills the media type, allocating a new format block that DsUtils.FreeAMMediaType frees.
        /// </summary>
        public void CopyTo(AMMediaType mediaType)
        {
            mediaType.majorType = MajorType;
            mediaType.subType = SubType;
            mediaType.formatType = FormatType;
            mediaType.formatSize = 0;
            mediaType.formatPtr = IntPtr.Zero;
            if (Wave == null)
                return;
            mediaType.formatSize = Marshal.SizeOf(typeof(WaveFormatEx));
            mediaType.formatPtr = Marshal.AllocCoTaskMem(mediaType.formatSize);
            Marshal.StructureToPtr(Wave, mediaType.formatPtr, false);
        }

        public AMMediaType ToMediaType()
        {
            var mediaType = new AMMediaType();
            CopyTo(mediaType);
            return mediaType;
        }
    }
}
