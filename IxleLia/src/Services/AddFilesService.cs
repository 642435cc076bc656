/*
 * Adds chosen files, or every file below a folder, to the IxleLia library through the analysis
 * queue, optionally into a collection. Only supported music files are queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.ProgressReporting;

namespace IxleLia.Services
{
    internal class AddFilesService : IAddFilesService, IService
    {
        private readonly IAnalysisQueueService _analysisQueueService;
        private readonly ISupportedFilesService _supportedFilesService;

        public AddFilesService(IAnalysisQueueService analysisQueueService, ISupportedFilesService supportedFilesService)
        {
            _analysisQueueService = analysisQueueService;
            _supportedFilesService = supportedFilesService;
        }

        /// <summary>
        /// A null list counts as empty. ToList runs the filter once, so the count check and the
        /// queue see the same files.
        /// </summary>
        public void AddFiles(IEnumerable<string> files, Guid? collectionId)
        {
            var supportedFiles = _supportedFilesService.RemoveUnsupportedMusicFiles(files.EmptyIfNull()).ToList();
            if (supportedFiles.Count == 0)
            {
                return;
            }

            // Files are queued as IxleLia library entries. The task is not awaited; a fault is
            // only traced, on the default scheduler.
            _analysisQueueService.AddFiles(supportedFiles, LibraryTypes.IxleLia, collectionId)
                .OnError(t => Tracing.TraceHandledError("Could not add files to the analysis queue", t.Exception), TaskScheduler.Default);
        }

        public void AddFolder(string path, Guid? collectionId)
        {
            // Paths from the recursive scan take the same filtering as chosen files.
            AddFiles(FolderSearch.RecursiveScan(path).Select(f => f.Path), collectionId);
        }
    }
}
