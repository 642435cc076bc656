/*
 * The base of the queues that work through song files: the list of queued files shown in the UI,
 * the count of files waiting (each file counted at most once, through its IsIncludedInQueueCount
 * flag), the count of files analysed, and the marking of a failed file with the error type its
 * exception stands for.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using IxleLia.Audio;
using IxleLia.Audio.Traktor;
using IxleLia.Domain;
using IxleLia.Framework.Collections;
using IxleLia.Online;

namespace IxleLia.Services
{
    internal abstract class SongFileQueueService : ISongFileQueueService
    {
        /// <summary>
        /// How many files AddOrReplaceQueuedFiles handles under one lock and one UI update.
        /// </summary>
        protected const int ChunkSize = 100;

        private int _queuedFileCount;
        private int _analyzedFileCount;

        public BulkUpdateObservableCollection<QueuedFile> Files { get; } = new BulkUpdateObservableCollection<QueuedFile>();

        public event EventHandler<EventArgs> ErrorDetected;

        public event EventHandler<EventArgs> QueueLengthChanged;

        public int QueuedFileCount => Interlocked.CompareExchange(ref _queuedFileCount, 0, 0);

        public int AnalyzedFileCount => Interlocked.CompareExchange(ref _analyzedFileCount, 0, 0);

        protected void IncrementQueuedFileCount(QueuedFile file)
        {
            lock (file.ProcessingLock)
            {
                if (file.IsIncludedInQueueCount)
                    return;
                file.IsIncludedInQueueCount = true;
            }

            Interlocked.Increment(ref _queuedFileCount);
            OnQueueLengthChanged();
        }

        /// <summary>
        /// Only a file still counted is taken off, so a file cancelled and then finished is not
        /// counted off twice.
        /// </summary>
        protected void DecrementQueuedFileCount(QueuedFile file)
        {
            lock (file.ProcessingLock)
            {
                if (!file.IsIncludedInQueueCount)
                    return;
                file.IsIncludedInQueueCount = false;
            }

            Interlocked.Decrement(ref _queuedFileCount);
            OnQueueLengthChanged();
        }

        protected void IncrementAnalyzedFileCount()
        {
            Interlocked.Increment(ref _analyzedFileCount);
        }

        protected void UpdateItemWithError(QueuedFile file, Exception exception)
        {
            exception = (exception as AggregateException)?.Flatten().InnerException ?? exception;
            file.ErrorType = GetErrorType(exception);
            file.ErrorText = exception.Message;
            file.Status = QueuedFileStatus.Error;

            ErrorDetected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The more specific exceptions come first: an invalid licence is also a key detection
        /// failure (as is no connection to the server), and a missing file is also an IO error.
        /// </summary>
        private static AnalysisErrorType GetErrorType(Exception exception)
        {
            switch (exception)
            {
                case InvalidLicenseException _:
                    return AnalysisErrorType.InvalidLicense;
                case KeyDetectionException _:
                case CommunicationException _:
                    return AnalysisErrorType.ConnectionFailure;
                case DamagedFileException _:
                    return AnalysisErrorType.DamagedFile;
                case FileTooLongException _:
                    return AnalysisErrorType.FileTooLong;
                case FileNotFoundException _:
                    return AnalysisErrorType.FileNotFound;
                case UnauthorizedAccessException _:
                    return AnalysisErrorType.UnauthorizedAccess;
                case IOException _:
                    return AnalysisErrorType.IOException;
                case TraktorOpenException _:
                    return AnalysisErrorType.TraktorOpen;
                default:
                    return AnalysisErrorType.Unknown;
            }
        }

        private void OnQueueLengthChanged()
        {
            QueueLengthChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
