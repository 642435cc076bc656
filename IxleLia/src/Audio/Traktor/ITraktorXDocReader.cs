using System.Collections.Generic;
using System.Xml.Linq;
using IxleLia.Annotations;
using IxleLia.Data;

namespace IxleLia.Audio.Traktor
{

    /// <summary>
    /// Provides domain-specific, null-savvy navigation and extraction of
    /// Traktor "collection.nml" collection file XML (<see cref="XDocument"/>).
    /// </summary>
    public interface ITraktorXDocReader
    {
        /// <summary>
        /// Gets the node for the song with the given file path from a Traktor ("collection.nml") collection file
        /// </summary>
        /// <param name="xDoc">
        /// The Traktor "collection.nml" collection file as a <see cref="XDocument"/>
        /// </param>
        /// <param name="songPath">
        /// The encoded path of the song, e.g. <c>C:/:Users/:User/:Music/:Artist - Song.mp3</c>
        /// </param>
        /// <returns>
        /// The node for the song with the given file path, or <c>null</c> if the song does not exist
        /// </returns>
        XElement GetSongElement(XDocument xDoc, [CanBeNull] string songPath);

        /// <summary>
        /// Gets the main child element for a song based on the name of the element
        /// </summary>
        /// <param name="xDoc">
        /// The Traktor "collection.nml" collection file as a <see cref="XDocument"/>
        /// </param>
        /// <param name="songPath">
        /// The encoded path of the song, e.g. <c>C:/:Users/:User/:Music/:Artist - Song.mp3</c>
        /// </param>
        /// <param name="childElementName">
        /// The name of the element, e.g. "CUE_V2"
        /// </param>
        /// <returns>
        /// The song's element for the actual song metadata
        /// </returns>
        XElement GetSongChildElement(XDocument xDoc, string songPath, string childElementName);

        /// <summary>
        /// Gets the song's element for the actual song metadata
        /// </summary>
        /// <param name="xDoc">
        /// The Traktor "collection.nml" collection file as a <see cref="XDocument"/>
        /// </param>
        /// <param name="songPath">
        /// The encoded path of the song, e.g. <c>C:/:Users/:User/:Music/:Artist - Song.mp3</c>
        /// </param>
        /// <returns>
        /// The song's element for the actual song metadata
        /// </returns>
        XElement GetSongInfoElement(XDocument xDoc, string songPath);

        /// <summary>
        /// <para>
        /// Gets all the song nodes from a Traktor ("collection.nml") collection file
        /// that correspond to the given <see cref="Song"/> from the IxleLia Library.
        /// </para>
        /// <para>
        /// Primarily uses Traktor's "UNIQUE_ID" attribute from the "ENTRY"
        /// node to determine uniqueness. If the "ENTRY" does not return a 
        /// "UNIQUE_ID" attribute, we know that Traktor can't track the "UNIQUE_ID"
        /// for the song yet, and we will use the actual file path to match the
        /// IxleLia Library Song.
        /// </para>
        /// </summary>
        /// 
        /// <param name="xDoc">
        /// The Traktor "collection.nml" collection file as a <see cref="XDocument"/>.
        /// </param>
        /// <param name="song">
        /// The IxleLia Library <see cref="Song"/> to match against Traktor
        /// "ENTRY" nodes.
        /// </param>
        /// 
        /// <returns>
        /// The matching either 0 or 1 or more <see cref="XElement"/>s.
        /// </returns>
        IEnumerable<XElement> GetGridElements(
            XDocument xDoc,
            Song song);

        /// <summary>
        /// Gets the beat grid markers (BPMD_GRID_MARKER) from a song element.
        /// </summary>
        /// <param name="songElement">
        /// The song's element from a Traktor collection file, or null.
        /// </param>
        /// <returns>
        /// An enumerable of beat time values in seconds, or empty if none.
        /// </returns>
        IEnumerable<double> GetBeatGridTimes(XElement songElement);

        /// <summary>
        /// Gets the length in seconds of a song  element from a Traktor ("collection.nml")
        /// collection file.
        /// </summary>
        /// 
        /// <param name="songElement">
        /// The song's element from a Traktor ("collection.nml") Traktor collection file or
        /// null.
        /// </param>
        /// 
        /// <returns>
        /// The length in seconds of the song or null.
        /// </returns>
        double? GetSongLength(XElement songElement);

        /// <summary>
        /// Gets the BPM value from a song element from a Traktor ("collection.nml")
        /// collection file.
        /// </summary>
        /// 
        /// <param name="songElement">
        /// The song's element from a Traktor ("collection.nml") Traktor collection file or
        /// null.
        /// </param>
        /// 
        /// <returns>
        /// The BPM value of the song or null.
        /// </returns>
        double? GetSongBPM(XElement songElement);
    }
}
