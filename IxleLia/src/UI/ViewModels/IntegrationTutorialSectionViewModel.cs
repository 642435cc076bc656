/*
 * A tutorial page about working with one DJ program: the TutorialSections value that
 * SwitchToTutorialViewMessage names it by, and the name of the program's logo for the list.
 */
namespace IxleLia.UI.ViewModels
{
    public class IntegrationTutorialSectionViewModel : TutorialSectionViewModel
    {
        public IntegrationTutorialSectionViewModel(TutorialSections section, string title, string fileName, string logoName)
            : base(title, fileName)
        {
            Section = section;
            LogoName = logoName;
        }

        public TutorialSections Section { get; }

        public string LogoName { get; }
    }
}
