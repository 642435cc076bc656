/*
 * Messages of the browse view: search and key filters, the selected songs, the audio-quality
 * summary, the current view and membership notices.
 */
using System.Collections.Generic;
using System.Linq;
using IxleLia.Data;

namespace IxleLia.Messages
{
    public class SearchTextChangedMessage
    {
        public string SearchText { get; set; }
    }

    /// <summary>
    /// This and the next message carry the same key but are separate types, so a subscriber to one
    /// never receives the other.
    /// </summary>
    public class SelectedKeyChangedMessage
    {
        public CamelotKey Key { get; set; }
    }

    public class CamelotSelectionChangedMessage
    {
        public CamelotKey Key { get; set; }
    }

    public class TopSelectedSongsChangedMessage
    {
        /// <summary>
        /// The list is kept by reference, so changes the publisher makes to it afterwards are seen
        /// by every receiver.
        /// </summary>
        public TopSelectedSongsChangedMessage(IList<string> filePaths)
        {
            FilePaths = filePaths;
        }

        public IList<string> FilePaths { get; }
    }

    public class AudioQualityWarningChangedMessage
    {
        public AudioQualityWarningChangedMessage(IEnumerable<string> songsWithAudioIssuesFilePaths, int clippedPeaksTotal, int songsTooLoudCount, int songsTooQuietCount)
        {
            // ToList copies the paths once here, so later changes to the source do not reach
            // receivers; a null source throws.
            SongsWithAudioIssuesFilePaths = songsWithAudioIssuesFilePaths.ToList();
            ClippedPeaksTotal = clippedPeaksTotal;
            SongsTooLoudCount = songsTooLoudCount;
            SongsTooQuietCount = songsTooQuietCount;
        }

        public IList<string> SongsWithAudioIssuesFilePaths { get; }
        public int ClippedPeaksTotal { get; }
        public int SongsTooLoudCount { get; }
        public int SongsTooQuietCount { get; }
    }

    public class CurrentViewChangedMessage
    {
        public KnownView CurrentView { get; set; }
    }

    /// <summary>
    /// Carries no data; publishing it is the whole request.
    /// </summary>
    public class SwitchToAnalysisViewMessage
    {
    }

    public class MembershipDueMessage
    {
        /// <summary>
        /// No range check: zero or a negative count is stored as given.
        /// </summary>
        public MembershipDueMessage(int daysUntilDue)
        {
            DaysUntilDue = daysUntilDue;
        }

        public int DaysUntilDue { get; }
    }
}
