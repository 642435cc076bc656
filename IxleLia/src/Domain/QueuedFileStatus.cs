/*
 * File queue states; three carry Description labels for display, the rest have none.
 */
using System.ComponentModel;

namespace IxleLia.Domain
{
    public enum QueuedFileStatus
    {
        Searching,
        Queued,
        Processing,

        [Description("Reading File")]
        ReadingFile,

        [Description("Detecting Key")]
        DetectingKey,

        [Description("Updating File")]
        UpdatingFile,

        Completed,
        Error
    }
}
