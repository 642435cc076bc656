namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// JSON payload stored in the proprietary energy frame, serialized with camel-case names.
    /// </summary>
    public class EnergyFrameContents
    {
        public int? EnergyLevel { get; set; }
        public string Source { get; set; }
        public int Algorithm { get; set; }
    }
}
