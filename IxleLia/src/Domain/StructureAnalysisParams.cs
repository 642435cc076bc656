/*
 * Input of the structure analysis: the local audio analysis of a file and the file's path.
 */
using IxleLia.Audio;

namespace IxleLia.Domain
{
    public class StructureAnalysisParams
    {
        public AudioAnalysisResult AudioAnalysis { get; set; }
        public string FileName { get; set; }
    }
}
