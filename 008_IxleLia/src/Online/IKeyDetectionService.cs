/*
 * Contract for detecting a song's key through the online service. DetectKeyParams bundles the song
 * path, an optional library reference, an optional tempo range and the improved pitch detection
 * switch. DetectKey returns a Task, so callers await the analysis result.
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

    public class DetectKeyParams
    {
        /// <summary>
        /// Assigns each argument to its property as given; no values are checked here.
        /// </summary>
        public DetectKeyParams(string songPath, string libraryFileReference, float? tempoRangeMin, float? tempoRangeMax, bool improvedPitchDetection)
        {
            this.SongPath = songPath;
            this.LibraryFileReference = libraryFileReference;
            this.TempoRangeMin = tempoRangeMin;
            this.TempoRangeMax = tempoRangeMax;
            this.ImprovedPitchDetection = improvedPitchDetection;
        }

        public string SongPath { get; set; }

        /// <summary>Reference to the Audio File in the Library; null if N/A</summary>
        public string LibraryFileReference { get; set; }

        /// <summary>
        /// Nullable, so either tempo bound may be left unset.
        /// </summary>
        public float? TempoRangeMin { get; set; }
        public float? TempoRangeMax { get; set; }
        public bool ImprovedPitchDetection { get; set; }
    }
}
