/*
 * Reads tags for a batch of files on a thread-pool task, one file after another, and fills each
 * QueuedFile either with its tags or with an error status, type and text; the task's result is
 * that same list in input order, and the callback hears of each file as it is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IxleLia.Domain;
using IxleLia.Framework.Collections;

namespace IxleLia.Services
{
    /// <summary>
    /// Gets the songs of another program's library ready to be put into the database: each file's
    /// tags are read (no analysis). A file that cannot be read comes back with an error status, and
    /// ErrorDetected is raised.
    /// </summary>
    public class ImportThirdPartySongsQueueService : IImportThirdPartySongsQueueService, IService
    {
        private readonly IFileAnalysisTaskProvider _analysisTaskProvider;

        public ImportThirdPartySongsQueueService(IFileAnalysisTaskProvider analysisTaskProvider)
        {
            _analysisTaskProvider = analysisTaskProvider;
        }

        public BulkUpdateObservableCollection<QueuedFile> Files { get; } = new BulkUpdateObservableCollection<QueuedFile>();

        public event EventHandler<EventArgs> ErrorDetected;

        public Task<IEnumerable<QueuedFile>> AddFiles(IEnumerable<string> filePaths, Action<int> OnChunkAmountProcessed)
        {
            return Task.Run(() =>
            {
                // ToList builds the QueuedFile objects once, so those updated in the loop are the
                // ones returned.
                var files = filePaths.Select(p => new QueuedFile(p)).ToList();

                foreach (var file in files)
                {
                    try
                    {
                        // Result blocks this worker until the tag read ends and rethrows a failure
                        // wrapped in an AggregateException.
                        file.Tags = _analysisTaskProvider.ReadFileTags(file).Result;
                    }
                    catch (Exception ex)
                    {
                        var error = ex is AggregateException ? ex.InnerException : ex;
                        file.Status = QueuedFileStatus.Error;
                        // Missing file or folder gives FileNotFound, access denied gives
                        // UnauthorizedAccess, any other error DamagedFile.
                        file.ErrorType = error is FileNotFoundException || error is DirectoryNotFoundException ? AnalysisErrorType.FileNotFound
                            : error is UnauthorizedAccessException ? AnalysisErrorType.UnauthorizedAccess
                            : AnalysisErrorType.DamagedFile;
                        file.ErrorText = error.Message;
                        ErrorDetected?.Invoke(this, EventArgs.Empty);
                    }

                    // Called with 1 after every file, read or failed, so three paths give three
                    // calls.
                    OnChunkAmountProcessed?.Invoke(1);
                }

                // The cast makes Task.Run return Task<IEnumerable<QueuedFile>>; a List result
                // would give Task<List<QueuedFile>>, which does not convert.
                return (IEnumerable<QueuedFile>)files;
            });
        }
    }
}
