/*
 * Top-level views the application can switch between.
 */
namespace IxleLia
{
    public enum KnownView
    {
        Analysis,
        Browse,
        Personalize,
        Tutorial
    }
}
