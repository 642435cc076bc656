/*
 * Writes changes into the .nml collection file by song path at three levels: the song entry, its
 * info element, or a named child element. PendingActionCount with its change event and IsUpdating
 * expose outstanding work. UpdateNow requests a write and Shutdown ends the writer.
 */
using System;
using System.Collections.Generic;

using IxleLia.Data;

namespace IxleLia.Audio.Traktor
{
    /// <summary>
    /// Writes a Traktor "collection.nml" collection file
    /// </summary>
    public interface ITraktorXmlFileWriter
    {
        void SetSongInfoAttribute(string songPath, string attributeName, string attributeValue);

        void SetSongAttribute(string songPath, string attributeName, string attributeValue);

        void SetCuePoints(string songPath, IList<SongEnergySegment> energySegments, bool overwriteExistingCuePoints, bool deleteExistingCuePoints);

        void SetSongChildElementAttribute(string songPath, string innerElementName, string attributeName, string value);

        void UpdateModifiedTimestamp(string songPath);

        void Shutdown();

        void UpdateNow();

        int PendingActionCount { get; }

        bool IsUpdating { get; }

        event EventHandler<EventArgs> PendingActionCountChanged;
    }
}
