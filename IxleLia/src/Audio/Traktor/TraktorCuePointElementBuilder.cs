using System.Globalization;
using System.Xml.Linq;
using IxleLia.Data;
using IxleLia.Services;

namespace IxleLia.Audio.Traktor
{
    /// <summary>
    /// Builds Traktor CUE_V2 cue elements from energy segments: START in milliseconds, and the
    /// cue's index as its hot cue number.
    /// </summary>
    class TraktorCuePointElementBuilder : ITraktorCuePointElementBuilder, IService
    {
        public const string CuePointElementName = "CUE_V2";

        /// <summary>
        /// TYPE of a plain cue point (1 is a fade-in, 4 a grid marker, 5 a loop).
        /// </summary>
        public const string CuePointType = "0";

        public XElement Create(SongEnergySegment segment, int cuePointIndex)
        {
            var element = new XElement(CuePointElementName);
            element.SetAttributeValue("NAME", "Energy " + segment.Energy);
            element.SetAttributeValue("DISPL_ORDER", "0");
            element.SetAttributeValue("TYPE", CuePointType);
            element.SetAttributeValue("START", segment.StartTime.TotalMilliseconds.ToString("0.000000", CultureInfo.InvariantCulture));
            element.SetAttributeValue("LEN", "0.000000");
            element.SetAttributeValue("REPEATS", "-1");
            element.SetAttributeValue("HOTCUE", cuePointIndex);

            return element;
        }
    }
}
