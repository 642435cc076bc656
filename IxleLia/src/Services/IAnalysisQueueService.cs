/*
 * Contract for the analysis queue. It adds files, file and cue-point pairs, or folders from a
 * library type, and counts queued and analysed files. It also cancels, retries, reanalyses, pauses
 * and resumes, with events for queue length, progress and state changes.
 */
using IxleLia.Audio;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Domain;

namespace IxleLia.Services
{

    public interface IAnalysisQueueService : ISongFileQueueService
    {

        Task AddFiles(IEnumerable<string> fileName, LibraryTypes fromLibraryType, Guid? collectionId = null);


        /// <summary>
        /// Each tuple pairs a file path with the cue points that go with it.
        /// </summary>
        Task AddFiles(List<(string, List<CuePoint>)> files, LibraryTypes fromLibraryType, Guid? collectionId = null);



        Task AddFolder(string folderPath, LibraryTypes libraryType, Guid? collectionId = null);


        int QueuedFileCount { get; }

        int AnalyzedFileCount
        {
            get;
        }

        bool IsPaused
        {
            get;
        }

        void CancelAnalysis(IList<QueuedFile> queuedFile);

        void RetryFailedFiles();

        /// <summary>
        /// reanalyseAudio defaults to true, so callers pass false explicitly to skip audio
        /// reanalysis.
        /// </summary>
        void ReanalyseSongs(IList<Guid> songIds, bool reanalyseAudio = true);

        void ReanalyseQueuedFiles(IList<QueuedFile> queuedFiles, bool reanalyseAudio = true);

        void RemoveExportedCuePoints(IList<QueuedFile> queuedFiles);

        void Pause();

        void Resume();


        event EventHandler<EventArgs> QueueLengthChanged;

        event EventHandler<ProgressChangedEventArgs> AnalisysQueueProgressChanged;


        void ReanalyseAllSongs(bool reanalyseAudio);

        event EventHandler<EventArgs> StateChanged;
    }
}
