/*
 * The overall energy of an analysed song, taken from its structure as the editor does after a
 * change, so analysis and later edits agree.
 */
using IxleLia.Analysis5.Contracts;
using IxleLia.Domain;

namespace IxleLia.Extensions
{
    public static class SongAnalysisResultExtensions
    {
        /// <summary>
        /// The energy level with the longest total time in the structure; without a structure or
        /// energy segments, the overall energy the analysis returned.
        /// </summary>
        public static int GetOverallEnergy(this SongAnalysisResult result, SongStructure structure)
        {
            if (structure?.EnergySegments != null && structure.EnergySegments.Count > 0)
            {
                return structure.CalculateOverallEnergy();
            }

            return result.OverallEnergy;
        }
    }
}
