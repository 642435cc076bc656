/*
 * Builds a cue point XML element from an energy segment and cue index.
 */
using System.Xml.Linq;

using IxleLia.Data;

namespace IxleLia.Audio.Pioneer
{
    internal interface IPioneerCuePointElementBuilder
    {
        XElement Create(
            SongEnergySegment segment,
            int cuePointIndex);
    }
}
