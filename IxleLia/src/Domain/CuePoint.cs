/*
 * A cue point at a time in seconds. It is stored as camel-case JSON in the proprietary
 * cue-point frame of a file and read from drops of cue lists.
 */
using IxleLia.Data;

namespace IxleLia.Domain
{
    public class CuePoint
    {
        public double Time { get; set; }

        /// <summary>
        /// The cue point at the start of an energy segment.
        /// </summary>
        public static CuePoint FromEnergySegment(SongEnergySegment energySegment)
        {
            return new CuePoint { Time = energySegment.StartTime.TotalSeconds };
        }

        public bool IsValuewiseEqualTo(CuePoint other)
        {
            return other != null && Time.Equals(other.Time);
        }
    }
}
