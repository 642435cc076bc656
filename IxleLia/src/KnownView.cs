/*
 * Top-level views the application can switch between.
 */
namespace IxleLia
{
    public enum KnownView
    {
        /// <summary>
        /// No view chosen yet (the default).
        /// </summary>
        None,
        Analysis,
        Browse,
        Personalize,
        Tutorial
    }
}
