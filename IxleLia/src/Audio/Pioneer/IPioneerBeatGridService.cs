using System.Collections.Generic;
using System.Xml.Linq;

using IxleLia.Data;

namespace IxleLia.Audio.Pioneer
{

    /// <summary>
    /// <para>
    /// Supplies easily testable functionality for adjusting cue point times so
    /// that they align with a track's beat grid.
    /// </para>
    /// <para>
    /// This interface will probably be used exclusively by <see cref="Updater"/>,
    /// but can be used for manually operating over XML without tying it to the
    /// specific application of updating node values.
    /// </para>
    /// </summary>
    internal interface IPioneerBeatGridService
    {
        /// <summary>
        /// <para>
        /// Co-opts IxleLia's energy segment format to be conformant with the
        /// additional requirements that Pioneer Rekordbox places on segments,
        /// since the two do not always line up (e.g. Rekordbox insists that cues
        /// must not overlap).
        /// </para>
        /// <para>
        /// Adjusts cue point times to align with a track's beat grid if it has
        /// one. This is called as the last step before sending cue data to the
        /// updater queue.
        /// </para>
        /// </summary>
        /// <param name="songElement">
        /// The song's corresponding node in a Pioneer collection file
        /// </param>
        /// <param name="energySegments">
        /// The list of energy segments to be written to the song element
        /// </param>
        /// <returns>
        /// The energy segments adjusted upon the track's beat grid, if any
        /// </returns>
        IList<SongEnergySegment> AdjustCuePointsToBeatGrid(
            XElement songElement,
            IList<SongEnergySegment> energySegments);
    }
}
