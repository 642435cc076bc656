/*
 * Contract for detecting a song's key through the online service. DetectKeyParams (beside
 * KeyDetectionService) bundles the file name, its local audio analysis and its tags. DetectKey
 * returns a Task, so callers await the analysis result.
 */
using System.Threading.Tasks;

namespace IxleLia.Online
{
    using Analysis5.Contracts;

    using Data;

    /// <summary>
    /// Service which is able to detect the key of song given its serialized file-path.
    /// </summary>
    internal interface IKeyDetectionService
    {
        /// <summary>
        /// Detects the Key of a song FROM the server and TO the server
        /// </summary>
        /// <param name="detectKeyParams">Path of the audiofile, reference to the Audio File in the Library and the analysis options</param>
        /// <returns>returns the analysis result of the song</returns>
        Task<SongAnalysisResult> DetectKey(DetectKeyParams detectKeyParams);
    }
}
