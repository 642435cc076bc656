namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// JSON payload stored in the proprietary key frame, serialized with camel-case names.
    /// </summary>
    public class KeyFrameContents
    {
        public string Key { get; set; }
        public string Source { get; set; }
        public int Algorithm { get; set; }
    }
}
