/*
 * Song queue states; two carry Description labels whose display text differs from the member name.
 */
using System.ComponentModel;

namespace IxleLia.Audio
{
    public enum QueuedSongStatus
    {
        Queued,
        Reading,

        [Description("Detecting Energy")]
        DetectingStructure,

        [Description("Updating File")]
        UpdatingFile,

        Completed,
        Error,
        Waiting,
        Removed
    }
}
