namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Why a song is shown, so handlers can tell a seek or a play request from a plain selection.
    /// </summary>
    public enum DisplaySongReason
    {
        DirectSelection,
        Seek,
        PlayRequested,
        AutoInteraction
    }
}
