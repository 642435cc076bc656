/*
 * An empty view model deriving from ViewModel, with no members of its own.
 */
using IxleLia.Framework.UI;

namespace IxleLia.CuePointDev
{
    public class CuePointAnalysisParameterViewModel : ViewModel
    {
    }
}
