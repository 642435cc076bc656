/*
 * Reads, writes and cleans audio file tags, and adds key, tempo and cue points from analysis. It
 * also builds and applies new file names. KeyAndTempoInfo carries analysis results into both tags
 * and names.
 */
using IxleLia.Data;
using IxleLia.Domain;

namespace IxleLia.Audio.Tagging
{
   public interface IAudioFileTagManager
    {
        AudioFileTags ReadTags(string fileName);

        void AlterTagsToIncludeKeyTempoAndCuePoints(
            QueuedFile file, KeyAndTempoInfo keyAndTempoInfo, bool writeCuePoints, bool overwriteExistingCuePoints, SongStructure songStructure);

        void RemoveCuePoints(QueuedFile file);

        void WriteTags(string fileName, AudioFileTags tags, KeyAndTempoInfo keyAndTempoInfo);

        /// <summary>
        /// Returns a name; renaming on disk is the separate RenameFile call.
        /// </summary>
        string GenerateNewFileName(string originalFileName, KeyAndTempoInfo keyAndTempoInfo);

        void RenameFile(string originalFileName, string newFileName);

        string GenerateCleanFileName(string file);

        void CleanTags(AudioFileTags tags);

        void UpdateKeyTempoEnergy(string fileName, KeyAndTempoInfo keyAndTempoInfo);

        /// <summary>
        /// Two overloads: one takes a Song, the other a SongStructure with an explicit file name.
        /// </summary>
        void UpdateCuePoints(Song song, bool overwriteExistingCuePoints, bool deleteExistingCuePoints);

        void UpdateCuePoints(SongStructure songStructure, string fileName, bool overwriteExistingCuePoints, bool deleteExistingCuePoints);
    }
}
