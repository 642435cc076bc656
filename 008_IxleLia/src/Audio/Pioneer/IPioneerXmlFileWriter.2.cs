/*
 * Applies changes to the XML collection file by song path, either as single song attributes or as
 * whole cue point sets. PendingActionCount, announced through PendingActionCountChanged, and
 * IsUpdating expose outstanding work. UpdateNow requests a write and Shutdown ends the writer.
 */
using System;
using System.Collections.Generic;

using IxleLia.Data;

namespace IxleLia.Audio.Pioneer
{
    /// <summary>
    /// Writes a Pioneer "Rekordbox.xml" collection file
    /// </summary>
    public interface IPioneerXmlFileWriter
    {
        void SetSongAttribute(string songPath, string attributeName, string attributeValue);

        void SetCuePoints(string songPath, IList<SongEnergySegment> energySegments, bool overwriteExistingCuePoints, bool deleteExistingCuePoints, bool hotCues, bool memoryCues);

        void Shutdown();

        void UpdateNow();

        int PendingActionCount { get; }

        bool IsUpdating { get; }

        event EventHandler<EventArgs> PendingActionCountChanged;

    }
}
