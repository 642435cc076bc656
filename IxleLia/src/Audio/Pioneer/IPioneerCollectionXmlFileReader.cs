/*
 * Locates the XML collection file and prepares temporary files for updating it; TryGetXmlFilePath
 * reports false while no path has been set.
 */
namespace IxleLia.Audio.Pioneer
{
    /// <summary>
    /// Reads the Pioneer "Rekordbox.xml" collection file
    /// </summary>
    public interface IPioneerCollectionXmlFileReader
    {
        /// <summary>
        /// Gets the file path of the Pioneer "Rekordbox.xml" collection file
        /// </summary>
        /// <param name="filePath">
        /// The file path of the Pioneer "Rekordbox.xml" collection file
        /// </param>
        /// <returns>
        /// <c>true</c> if the collection file path has been set, otherwise <c>false</c>
        /// </returns>
        bool TryGetXmlFilePath(out string filePath);
        
        /// <summary>
        /// Follows the Try pattern: use tempFiles only when the call returns true.
        /// </summary>
        bool TryCreateTempFilesForUpdating(out TempFilesForUpdating tempFiles);
    }
}
