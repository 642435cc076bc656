/*
 * Builds a cue point XML element from an energy segment and cue index.
 */
using System.Xml.Linq;

using IxleLia.Data;

namespace IxleLia.Audio.Traktor
{
    internal interface ITraktorCuePointElementBuilder
    {
        XElement Create(
            SongEnergySegment segment,
            int cuePointIndex);
    }
}
