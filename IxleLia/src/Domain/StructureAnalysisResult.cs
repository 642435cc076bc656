/*
 * Result of the structure analysis: the song structure with the overall energy and the two
 * main keys.
 */
using IxleLia.Data;

namespace IxleLia.Domain
{
    public class StructureAnalysisResult
    {
        public SongStructure Structure { get; set; }
        public int? OverallEnergy { get; set; }
        public CamelotKey MainKey { get; set; }
        public CamelotKey SecondKey { get; set; }
    }
}
