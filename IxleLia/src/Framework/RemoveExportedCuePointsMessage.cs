/*
 * Asks for the cue points exported to the DJ software to be removed from these files.
 */
using System.Collections.Generic;
using IxleLia.Domain;

namespace IxleLia.Framework
{
    public class RemoveExportedCuePointsMessage
    {
        public IList<QueuedFile> Files { get; set; }
    }
}
