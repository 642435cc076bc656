/*
 * Load states of a player deck: empty, loading or loaded.
 */
namespace IxleLia.Audio
{
    public enum DeckState
    {
        Empty,
        Loading,
        Loaded
    }
}
