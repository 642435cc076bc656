using IxleLia.Data;

namespace IxleLia.Audio
{
    /// <summary>
    /// Key, tempo and energy results for a track. Tempo and energy are null when no value is known.
    /// </summary>
    public class KeyAndTempoInfo
    {
        public CamelotKey InitialKey { get; set; }
        public CamelotKey SecondKey { get; set; }
        public double? Tempo { get; set; }
        public int? Energy { get; set; }
    }
}
