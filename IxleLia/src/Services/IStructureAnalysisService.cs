using IxleLia.Analysis5.Contracts;
using IxleLia.Domain;
using System.Threading.Tasks;

namespace IxleLia.Services
{
	/// <summary>
	/// Internal. Combines the analysis parameters with a finished song analysis result to produce a
	/// structure.
	/// </summary>
	internal interface IStructureAnalysisService
	{
		Task<StructureAnalysisResult> DetermineStructure(StructureAnalysisParams structureAnalysisParams, SongAnalysisResult songAnalysisResult);
	}
}
