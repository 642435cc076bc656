/*
 * Lists the tutorial sections a tutorial view switch message can target.
 */
namespace IxleLia.UI.ViewModels;

public enum TutorialSections
{
    Serato,
    Traktor,
    ITunes,
    Pioneer,
    Ableton
}
