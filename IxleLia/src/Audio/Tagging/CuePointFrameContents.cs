using System.Collections.Generic;
using IxleLia.Domain;

namespace IxleLia.Audio.Tagging
{
    /// <summary>
    /// JSON payload stored in the proprietary cue-point frame.
    /// </summary>
    public class CuePointFrameContents
    {
        public IEnumerable<CuePoint> Cues { get; set; }
        public string Source { get; set; }
        public int Algorithm { get; set; }
    }
}
