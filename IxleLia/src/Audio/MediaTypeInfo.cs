using System;

namespace IxleLia.Audio
{
    /// <summary>
    /// Holds only the major type GUID, copied out of a media type that is freed straight away.
    /// </summary>
    public class MediaTypeInfo
    {
        public Guid MajorType { get; set; }
    }
}
