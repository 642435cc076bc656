/*
 * Locates, sets and reads the .nml collection file. It covers path lookup and change, temporary
 * files for updating, an async read of the whole document, and enumeration of playlists and
 * tracks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using IxleLia.Audio.Pioneer;
using IxleLia.Domain;

namespace IxleLia.Audio.Traktor
{
    /// <summary>
    /// Reads the Traktor "collection.nml" collection file
    /// </summary>
    public interface ITraktorCollectionXmlFileReader
    {
        /// <summary>
        /// Gets the file path of the Traktor "collection.nml" collection file
        /// </summary>
        /// <param name="filePath">
        /// The file path of the Traktor "collection.nml" collection file
        /// </param>
        /// <returns>
        /// <c>true</c> if the collection file path has been set, otherwise <c>false</c>
        /// </returns>
        bool TryGetXmlFilePath(out string filePath);

        /// <summary>
        /// Sets the file path of the Traktor "collection.nml" collection file
        /// </summary>
        /// <param name="filePath">The new collection file path</param>

        /// <returns><c>true</c> if the file exists, otherwise <c>false</c>.</returns>
        bool TrySetXmlFilePath(string filePath);

        /// <summary>
        /// Try pattern: use tempFiles only when the call returns true.
        /// </summary>
        bool TryCreateTempFilesForUpdating(out TempFilesForUpdating tempFiles);
        
        /// <summary>
        /// Returns a Task, so callers await the whole XDocument rather than block on the read.
        /// </summary>
        Task<XDocument> ReadXmlFileToEndAsync();

        
        /// <summary>
        /// chunkRead is an optional callback taking an int; it defaults to null.
        /// </summary>
        IEnumerable<ThirdPartyCollection> StreamPlaylists(
            System.Action<int> chunkRead = null);

        IEnumerable<Track> StreamAllTracks();
    }
}
