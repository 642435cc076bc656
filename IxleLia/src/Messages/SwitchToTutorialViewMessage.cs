/*
 * Message asking for a switch to the tutorial view. It carries either a tutorial section or a page
 * name; each constructor sets only one of them and leaves the other null.
 */
using IxleLia.UI.ViewModels;

namespace IxleLia.Messages;

internal class SwitchToTutorialViewMessage
{
    public SwitchToTutorialViewMessage(TutorialSections section)
    {
        Section = section;
    }

    public SwitchToTutorialViewMessage(string pageName)
    {
        PageName = pageName;
    }

    public TutorialSections? Section { get; }
    public string? PageName { get; }
}
