/*
 * Songs added, changed, retagged or removed, and requests about single songs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Data;
using IxleLia.Services;

namespace IxleLia.Messages
{
    public class SongRetaggedMessage
    {
        public string FileName { get; set; }
    }

    public class SongDeletingMessage
    {
        public Guid SongId { get; set; }
        public string FilePath { get; set; }
    }

    public class SongsCreatedMessage
    {
        public SongsCreatedMessage(IEnumerable<Song> songs)
        {
            Songs = songs.ToList();
        }

        public SongsCreatedMessage(Song song) : this(new[] { song })
        {
        }

        public IList<Song> Songs { get; }
    }

    public class SongsDeletedMessage
    {
    }

    public class SongAddedToAnalysisMessage
    {
    }

    /// <summary>
    /// Files to analyse, each with the ids of the collections it is to be added to.
    /// </summary>
    public class AnalyseNewAudioFilesMessage
    {
        public Dictionary<string, List<Guid>> FileNamesAndCollections { get; set; }
    }

    public class ReadTagsErrorMessage
    {
        public Guid SongId { get; set; }
        public AnalysisErrorType ErrorType { get; set; }
        public string ErrorText { get; set; }
    }

    public class ShowEditSongDetailsMessage
    {
        public Guid SongId { get; set; }

        /// <summary>
        /// The songs of the current results, so the editor can step through them.
        /// </summary>
        public IList<Guid> SearchResultsSongIds { get; set; }
    }

    public class TagEditorResultsUpdatedMessage
    {
    }
}
