using System.Collections.Generic;
using System.Xml.Linq;
using IxleLia.Annotations;

namespace IxleLia.Audio.Pioneer
{
    /// <summary>
    /// Provides domain-specific, null-savvy navigation and extraction of
    /// Pioneer "Rekordbox.xml" collection file XML (<see cref="XDocument"/>).
    /// </summary>
    public interface IPioneerXDocReader
    {
        /// <summary>
        /// Gets the node for the song with the given file path from a Pioneer "Rekordbox.xml" collection file
        /// </summary>
        /// <param name="xDoc">
        /// The Pioneer "Rekordbox.xml" collection file as a <see cref="XDocument"/>
        /// </param>
        /// <param name="songPath">
        /// The URI-formatted path of the song, e.g. <c>file://localhost/C:/Music/Artist - Song.mp3</c>
        /// </param>
        /// <returns>
        /// The node for the song with the given file path, or <c>null</c> if the song does not exist
        /// </returns>
        XElement GetSongElement(XDocument xDoc, [CanBeNull] string songPath);

        /// <summary>
        /// Gets all the song nodes a Pioneer "Rekordbox.xml" collection file, keyed by their file path
        /// </summary>
        /// <param name="xDoc">
        /// The Pioneer "Rekordbox.xml" collection file as a <see cref="XDocument"/>.
        /// </param>
        /// <returns>
        /// All the song nodes a Pioneer "Rekordbox.xml" collection file, keyed by their file path
        /// </returns>
        Dictionary<string, XElement> GetSongElements(XDocument xDoc);

        /// <summary>
        /// Reads the beat grid positions from a song's XML element.
        /// </summary>
        /// <param name="songElement">The song's XML element. May be null.</param>
        /// <returns>An enumerable of beat times in seconds.</returns>
        IEnumerable<PioneerTempoEntry> GetBeatGridTimes(XElement songElement);

        /// <summary>
        /// Gets the length in seconds of a song from a the song's element from a Pioneer "Rekordbox.xml" collection file.
        /// </summary>
        /// <param name="songElement">
        /// The song's element from a Pioneer "Rekordbox.xml" collection file, or <c>null</c>.
        /// </param>
        /// <returns>
        /// The length in seconds of the song, or <c>null</c>.
        /// </returns>
        double? GetSongLength(XElement songElement);

        /// <summary>
        /// Gets the XML node for the playlist with the given name
        /// </summary>
        /// <param name="xDoc">
        /// The Collection XML as a <see cref="XDocument"/>
        /// </param>
        /// <param name="name">
        /// The name of the playlist
        /// </param>
        /// <param name="createIfNotExist">
        /// <c>true</c> to create the playlist node if it does not already exist, otherwise <c>false</c>.
        /// </param>
        /// <returns>
        /// The XML node of the playlist, or <c>null</c> if no playlist with the given name.
        /// </returns>
        XElement GetPlaylist(XDocument xDoc, string name, bool createIfNotExist);
    }
}
