/*
 * Implements IAnalysisQueueService by recording each call of the path-list AddFiles and doing
 * nothing else. The cue point and folder add methods throw NotSupportedException, the counters
 * report zero, the control methods are empty, and the events drop their handlers. A test using it
 * therefore sees only what was passed to AddFiles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.Collections;
using IxleLia.Services;

namespace IxleLia.Tests.Library
{
    /// <summary>
    /// Stands in for the analysis queue, which needs the audio engine; it records what it is
    /// asked to add.
    /// </summary>
    internal class RecordingQueue : IAnalysisQueueService
    {
        /// <summary>
        /// One tuple per call, in call order. Each holds its own list made by ToList, so a lazy
        /// sequence of paths is read once, at the time of the call.
        /// </summary>
        public List<(List<string> Files, LibraryTypes Library, Guid? CollectionId)> Added { get; } = new List<(List<string>, LibraryTypes, Guid?)>();

        public Task AddFiles(IEnumerable<string> fileName, LibraryTypes fromLibraryType, Guid? collectionId = null)
        {
            Added.Add((fileName.ToList(), fromLibraryType, collectionId));
            // A completed task, so callers that await it go on at once.
            return Task.FromResult(0);
        }

        /// <summary>
        /// A test that reaches this overload or AddFolder gets an exception instead of having the
        /// files dropped without notice.
        /// </summary>
        public Task AddFiles(List<(string, List<CuePoint>)> files, LibraryTypes fromLibraryType, Guid? collectionId = null) => throw new NotSupportedException();
        public Task AddFolder(string folderPath, LibraryTypes libraryType, Guid? collectionId = null) => throw new NotSupportedException();
        /// <summary>
        /// An empty collection that nothing ever adds to.
        /// </summary>
        public BulkUpdateObservableCollection<QueuedFile> Files { get; } = new BulkUpdateObservableCollection<QueuedFile>();
        public int QueuedFileCount => 0;
        public int AnalyzedFileCount => 0;
        public bool IsPaused => false;
        public void CancelAnalysis(IList<QueuedFile> queuedFile) { }
        public void RetryFailedFiles() { }
        public void ReanalyseSongs(IList<Guid> songIds, bool reanalyseAudio = true) { }
        public void ReanalyseQueuedFiles(IList<QueuedFile> queuedFiles, bool reanalyseAudio = true) { }
        public void RemoveExportedCuePoints(IList<QueuedFile> queuedFiles) { }
        public void Pause() { }
        public void Resume() { }
        public void ReanalyseAllSongs(bool reanalyseAudio) { }
        /// <summary>
        /// The accessors ignore the handler, so subscribers are never called.
        /// </summary>
        public event EventHandler<EventArgs> ErrorDetected { add { } remove { } }
        public event EventHandler<EventArgs> QueueLengthChanged { add { } remove { } }
        public event EventHandler<ProgressChangedEventArgs> AnalisysQueueProgressChanged { add { } remove { } }
        public event EventHandler<EventArgs> StateChanged { add { } remove { } }
    }
}
