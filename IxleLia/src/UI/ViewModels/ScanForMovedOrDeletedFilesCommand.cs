namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Sent when a scan for moved or deleted files is requested.
    /// </summary>
    public class ScanForMovedOrDeletedFilesCommand
    {
    }
}
