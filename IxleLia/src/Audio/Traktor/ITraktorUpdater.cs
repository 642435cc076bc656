/*
 * Per-song edits to the .nml collection, addressed by song path: cue points, comments, artist,
 * title, Camelot key and modified timestamp. PendingUpdateCount reports edits outstanding.
 */
using System.Collections.Generic;

using IxleLia.Data;

namespace IxleLia.Audio.Traktor
{
    public interface ITraktorUpdater
    {
        /// <summary>
        /// Unlike the other collection updater, takes no hot cue or memory cue flags.
        /// </summary>
        void UpdateEnergySegments(
            string songPath,
            IList<SongEnergySegment> energySegments,
            bool overwriteExistingCuePoints,
            bool deleteExistingCuePoints);

        void UpdateComments(string songPath, string comments);

        void UpdateArtist(string songPath, string artistName);

        void UpdateTitle(string songPath, string title);

        int PendingUpdateCount { get; }

        void UpdateKey(string songPath, CamelotKey key);

        void UpdateModifiedTimestamp(string songPath);
    }
}
