using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Services;
using IxleLia.UI.GlobalMessageHandlers;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.GlobalEventHandlers;

/// <summary>
/// Walks the whole library in batches, records songs whose files no longer exist, then reports the
/// result in a dialog.
/// </summary>
internal class ScanForMovedOrDeletedFilesCommandHandler : GlobalMessageHandler
{
    private readonly Func<MissingFilesResolutionDialogViewModel> _missingFilesDialogFactory;

    private readonly IDialogService _dialogService;

    private readonly ICollectionManager _collectionManager;

    private readonly IMissingFilesService _missingFilesService;

    private readonly IAnalysisQueueService _analysisQueueService;

    public ScanForMovedOrDeletedFilesCommandHandler(Messenger messenger, IDialogService dialogService, ICollectionManager collectionManager, IMissingFilesService missingFilesService, IAnalysisQueueService analysisService, Func<MissingFilesResolutionDialogViewModel> missingFilesDialogFactory)
        : base(messenger)
    {
        _dialogService = dialogService;
        _collectionManager = collectionManager;
        _missingFilesService = missingFilesService;
        _missingFilesDialogFactory = missingFilesDialogFactory;
        _analysisQueueService = analysisService;
    }

    protected override void SubscribeToMessages()
    {
        Messenger.Messages<ScanForMovedOrDeletedFilesCommand>()
            .ObserveOnDispatcher()
            .Subscribe(HandleMessage);
    }

    private void HandleMessage(ScanForMovedOrDeletedFilesCommand message)
    {
        var cts = new CancellationTokenSource();

        // The scan runs on a pool thread while ShowOperationProgress shows progress; cts lets the
        // progress UI cancel it.
        IOperationProgressSource operation = Task.Run(async () =>
        {
            // Songs are loaded as minimal projections of ID, File and SongName and processed in
            // slices of 1000 to bound memory per batch.
            foreach (var songs in _collectionManager
                         .EnumerateAllSongs(1000, s => new Song
                         {
                             ID = s.ID,
                             File = s.File,
                             SongName = s.SongName
                         })
                         .Slice(1000))
            {
                // Cancellation is checked once per batch, so up to 1000 existence checks can still
                // run after cancel.
                cts.Token.ThrowIfCancellationRequested();

                var missingFiles = songs
                                   .Where(s => !File.Exists(s.File))
                                   .Select(s => new MissingFile()
                                   {
                                       FileName = s.File,
                                       SongName = s.SongName,
                                       SongId = s.ID
                                   }).ToList();
                // Queue entries with FileNotFound errors are re-read for every batch. Entries
                // without a Song get Guid.Empty and fall back to the queue's file name. The full
                // path is kept, as for the songs above, so a song reported by both is listed once.
                var queueErrors = _analysisQueueService.Files
                                                       .Where(s => s.ErrorType == AnalysisErrorType.FileNotFound)
                                                       .Select(f => new MissingFile()
                                                       {
                                                           FileName = f.FullPath,
                                                           SongName = f.Song != null ? f.Song.SongName : f.FileName,
                                                           SongId = f.Song != null ? f.Song.ID : Guid.Empty
                                                       })
                                                       .Distinct();

                missingFiles.AddRange(queueErrors);
                // LogMissingFiles runs on the UI thread, and awaiting it keeps the batches in
                // order.
                await Task.Factory.StartNew(() => _missingFilesService.LogMissingFiles(missingFiles),
                    cts.Token,
                    TaskCreationOptions.None,
                    Schedulers.UIThread);
            }
        }, cts.Token).ToOperationProgressSource("Scanning for moved or deleted files.", cts);

        _dialogService.ShowOperationProgress(operation);

        // This reads the service's accumulated list, including files logged before this scan.
        if (_missingFilesService.MissingFiles.Count > 0)
        {
            _dialogService.ShowDialogForViewModel(_missingFilesDialogFactory.Invoke());
        }
        else
        {
            _dialogService.ShowInformation("All files are present and correct.", null);
        }
    }
}
