// Stand-in for DirectShowLib: the GUIDs and enumerations of the DirectShow SDK that the program
// names (media types, time formats, filter categories, event codes, states, seeking flags).
using System;

namespace DirectShowLib
{
    public static class MediaType
    {
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        public static readonly Guid Stream = new Guid("E436EB83-524F-11CE-9F53-0020AF0BA770");
    }

    public static class MediaSubType
    {
        /// <summary>Matches any subtype where a media type is used as a pattern.</summary>
        public static readonly Guid Null = Guid.Empty;
        public static readonly Guid PCM = new Guid("00000001-0000-0010-8000-00AA00389B71");
        public static readonly Guid IEEE_FLOAT = new Guid("00000003-0000-0010-8000-00AA00389B71");
    }

    public static class FormatType
    {
        public static readonly Guid WaveEx = new Guid("05589F81-C356-11CE-BF01-00AA0055595A");
    }

    public static class TimeFormat
    {
        /// <summary>Reference time: units of 100 nanoseconds.</summary>
        public static readonly Guid MediaTime = new Guid("7B785574-8C82-11CF-BC0C-00AA00AC74F6");
    }

    public static class FilterCategory
    {
        public static readonly Guid AudioRendererCategory = new Guid("E0F158E1-CB04-11D0-BD4E-00A0C911CE86");
    }

    public enum EventCode
    {
        Complete = 0x01,
        UserAbort = 0x02,
        ErrorAbort = 0x03,
        StateChange = 0x32
    }

    public enum FilterState
    {
        Stopped = 0,
        Paused = 1,
        Running = 2
    }

    public enum PinDirection
    {
        Input = 0,
        Output = 1
    }

    [Flags]
    public enum AMSeekingSeekingFlags
    {
        NoFlags = 0,
        NoPositioning = 0,
        AbsolutePositioning = 1,
        RelativePositioning = 2,
        PositioningBitsMask = 3
    }
}
