/*
 * Per-song edits to a collection file, each addressed by song path: cue points, comments, artist,
 * title and Camelot key. PendingUpdateCount reports edits still outstanding.
 */
using System.Collections.Generic;

using IxleLia.Data;

namespace IxleLia.Audio.Pioneer
{
    public interface IPioneerUpdater
    {
        /// <summary>
        /// The flags choose whether existing cues are overwritten or deleted, and whether hot cues,
        /// memory cues or both are written.
        /// </summary>
        void UpdateEnergySegments(
            string songPath,
            IList<SongEnergySegment> energySegments,
            bool overwriteExistingCuePoints,
            bool deleteExistingCuePoints,
            bool hotCues,
            bool memoryCues);

        void UpdateComments(string songPath, string comments);

        void UpdateArtist(string songPath, string artistName);

        void UpdateTitle(string songPath, string title);

        int PendingUpdateCount { get; }

        void UpdateKey(string songPath, CamelotKey key);
    }
}
