using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IxleLia.Audio.Tagging;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Query;
using IxleLia.Services;
using IxleLia.UI.GlobalMessageHandlers;
using IxleLia.UI.ViewModels;
using NHibernate;
using NHibernate.Linq;

namespace IxleLia.UI.GlobalEventHandlers;

/// <summary>
/// Strips the app's additions from song files' names and/or tags, one transaction per song,
/// collecting the files that could not be changed.
/// </summary>
internal class RemoveMetadataAdditionsFromFilesRequestHandler : GlobalMessageHandler
{
    private class ProcessFilesResult
    {
        public List<string> FailedFiles;
    }

    private readonly IDialogService _dialogService;

    private readonly IAudioFileTagManager _tagManager;

    private readonly IFileUpdateManager _fileUpdateManager;

    private readonly Lazy<ISessionFactory> _sessionFactory;

    private readonly Messenger _messenger;

    public RemoveMetadataAdditionsFromFilesRequestHandler(Messenger messenger, IDialogService dialogService, IAudioFileTagManager tagManager, IFileUpdateManager fileUpdateManager, Lazy<ISessionFactory> sessionFactory)
        : base(messenger)
    {
        _dialogService = dialogService;
        _tagManager = tagManager;
        _fileUpdateManager = fileUpdateManager;
        _sessionFactory = sessionFactory;
        _messenger = messenger;
    }

    protected override void SubscribeToMessages()
    {
        // Base subscriptions are kept before this handler adds its own.
        base.SubscribeToMessages();

        Messenger.Messages<RemoveMetadataAdditionsFromSongsRequest>()
            .ObserveOnDispatcher()
            .Subscribe(HandleRequest);
    }

    private void HandleRequest(RemoveMetadataAdditionsFromSongsRequest request)
    {
        var progressSource = new OperationProgressSource()
        {
            SupportsCancellation = true,
            OperationName = "Removing IxleLia data from files",
            ReportsProgress = true
        };

        // The continuation runs on the UI thread so its dialogs can be shown. Cancelled runs show
        // nothing.
        BeginTask(request, progressSource)
            .ContinueWith(t =>
                          {
                              if (t.IsFaulted)
                              {
                                  // Task exceptions arrive wrapped in an AggregateException, so
                                  // the inner exception holds the real cause.
                                  _dialogService.ShowErrorMessage("Removing IxleLia data from files failed: " + t.Exception.InnerException.Message);
                                  Tracing.TraceHandledError(t.Exception.InnerException);
                              }
                              else if (!t.IsCanceled)
                              {
                                  if (t.Result.FailedFiles.Count > 0)
                                  {
                                      // For example, 3 failures report the first path "and 2 other
                                      // files".
                                      var message = t.Result.FailedFiles.Count > 1 ? $"IxleLia data could not be removed from '{t.Result.FailedFiles.First()}' and {t.Result.FailedFiles.Count - 1} other files, possibly because the files are in use."
                                          : $"IxleLia data could not be removed from '{t.Result.FailedFiles.First()}', possibly because the file is in use.";
                                      _dialogService.ShowInformation(message, null);
                                  }
                              }
                          },
                          Schedulers.UIThread);

        // The progress dialog is shown after the task starts, and the task reports progress to it.
        _dialogService.ShowOperationProgress(progressSource);
    }

    private Task<ProcessFilesResult> BeginTask(RemoveMetadataAdditionsFromSongsRequest request, OperationProgressSource progressSource)
    {
        // LongRunning gives this a dedicated thread, since it holds a lock and does file I/O for
        // every song.
        return Task.Factory.StartNew(() => ProcessRequest(request, progressSource),
            progressSource.GetCancellationToken(),
            TaskCreationOptions.LongRunning,
            TaskScheduler.Default);
    }

    private ProcessFilesResult ProcessRequest(RemoveMetadataAdditionsFromSongsRequest request, OperationProgressSource progressSource)
    {
        try
        {
            double filesProcessed = 0;
            var result = new List<string>();

            // Holding QueryMutex serialises this with other background queries. Nothing is
            // processed once shutdown has begun, and an empty result is returned.
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using var session = _sessionFactory.Value.OpenSession();

                    foreach (var songId in request.SongIds)
                    {
                        // Cancelling stops at the next song, and songs already committed stay
                        // changed.
                        if (progressSource.GetCancellationToken().IsCancellationRequested)
                        {
                            break;
                        }

                        using (ITransaction tx = session.BeginTransaction())
                        {
                            // An ID with no matching song is skipped but still counts toward
                            // progress.
                            var song = session.Query<Song>().FirstOrDefault(s => s.ID == songId);

                            if (song != null)
                            {
                                try
                                {
                                    // Order is important here.  RenameFileIfRequired updates
                                    // the song.File field, so the file must be renamed before
                                    // the tags are cleaned.

                                    RenameFileIfRequired(song, request.Options);

                                    CleanTagsIfRequired(song, request.Options);
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one file is recorded and the loop goes on. The
                                    // transaction is still committed, so a rename that succeeded
                                    // before a tag failure keeps its new path.
                                    Tracing.TraceHandledError(song.File, ex);
                                    result.Add(song.File);
                                }
                            }

                            tx.Commit();
                        }

                        filesProcessed++;
                        // Done as double division; for example, 1 of 3 songs reports 33.
                        progressSource.ReportProgress((int)((filesProcessed / request.SongIds.Count) * 100));
                    }
                }
            }

            return new ProcessFilesResult()
            {
                FailedFiles = result
            };
        }
        finally
        {
            // Runs even on exception, so the progress dialog always closes.
            progressSource.SetCompleted();
        }
    }

    private void CleanTagsIfRequired(Song song, MetadataAdditionsRemovalOptions options)
    {
        // Skipped unless the FromTags flag is set.
        if ((options & MetadataAdditionsRemovalOptions.FromTags) != MetadataAdditionsRemovalOptions.FromTags)
            return;

        // Tags are rebuilt from the database fields, not read from the file, then cleaned in
        // place.
        var tags = GetCurrentTagValuesFromSong(song);
        _tagManager.CleanTags(tags);

        var updateResult = _fileUpdateManager.DoFileUpdate(() =>
                                                           {
                                                               _tagManager.WriteTags(song.File, tags, null);
                                                               _messenger.Publish(new SongRetaggedMessage { FileName = song.File });
                                                           },
            song.File, false);

        // PrepareForRethrow is called before rethrowing the update's captured exception, so the
        // original trace survives.
        if (updateResult.Status == FileUpdateStatus.Error)
        {
            updateResult.Error.PrepareForRethrow();
            throw updateResult.Error;
        }

        // The database is updated only after the file write succeeded.
        UpdateSongWithCleanedTagValues(song, tags);
    }

    private void RenameFileIfRequired(Song song, MetadataAdditionsRemovalOptions options)
    {
        if ((options & MetadataAdditionsRemovalOptions.FromFileName) != MetadataAdditionsRemovalOptions.FromFileName)
            return;

        // The file is renamed only if FromFileName is set, and song.File changes only after the
        // rename succeeds.
        var originalFileName = song.File;
        var newFileName = _tagManager.GenerateCleanFileName(originalFileName);

        var updateResult = _fileUpdateManager.DoFileUpdate(() =>
                                                           {
                                                               _tagManager.RenameFile(originalFileName, newFileName);
                                                           },
            originalFileName, false);

        if (updateResult.Status == FileUpdateStatus.Error)
        {
            updateResult.Error.PrepareForRethrow();
            throw updateResult.Error;
        }

        song.File = newFileName;
    }

    private AudioFileTags GetCurrentTagValuesFromSong(Song song)
    {
        return new AudioFileTags
        {
            Artist = song.ArtistName,
            Comments = song.Comment,
            Genre = song.Genre,
            Album = song.Album,
            Grouping = song.Grouping,
            Year = song.Year,
            Title = song.SongName
        };
    }

    private void UpdateSongWithCleanedTagValues(Song song, AudioFileTags tags)
    {
        // order is important here to avoid some silly bugs when retagging
        // after deleting a file's IxleLia data: the artist
        // MUST be updated before the song name
        song.ArtistName = tags.Artist;
        song.SongName = tags.Title;
        song.Genre = tags.Genre;
        song.Album = tags.Album;
        song.Grouping = tags.Grouping;
        song.Year = tags.Year;
        song.Comment = tags.Comments;
    }
}
