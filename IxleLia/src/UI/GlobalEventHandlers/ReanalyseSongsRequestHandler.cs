using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using IxleLia.Framework;
using IxleLia.Services;
using IxleLia.UI.GlobalMessageHandlers;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.GlobalEventHandlers;

/// <summary>
/// Forwards reanalysis and cue-point removal requests to the analysis queue service on the default
/// scheduler, off the UI thread.
/// </summary>
internal class ReanalyseSongsRequestHandler : GlobalMessageHandler
{
    private readonly IAnalysisQueueService _analysisQueueService;

    public ReanalyseSongsRequestHandler(Messenger messenger, IAnalysisQueueService analysisQueueService)
        : base(messenger)
    {
        _analysisQueueService = analysisQueueService;
    }

    protected override void SubscribeToMessages()
    {
        // Queue operations can be slow, so they are observed on Scheduler.Default and the
        // publisher is not blocked.
        Messenger.Messages<ReanalyseSongsMessage>()
            .ObserveOn(Scheduler.Default)
            .Subscribe(HandleMessage);

        Messenger.Messages<ReanalyseAllSongsMessage>()
            .ObserveOn(Scheduler.Default)
            .Subscribe(HandleAllSongsMessage);

        Messenger.Messages<RemoveExportedCuePointsMessage>()
            .ObserveOn(Scheduler.Default)
            .Subscribe(HandleRemoveCuePointsMessage);
    }

    private void HandleMessage(ReanalyseSongsMessage message)
    {
        // The second argument is the inverse of TagOnly: a tag-only request passes false.
        _analysisQueueService.ReanalyseQueuedFiles(message.Files, !message.TagOnly);
    }

    private void HandleAllSongsMessage(ReanalyseAllSongsMessage message)
    {
        _analysisQueueService.ReanalyseAllSongs(!message.TagOnly);
    }

    private void HandleRemoveCuePointsMessage(RemoveExportedCuePointsMessage message)
    {
        _analysisQueueService.RemoveExportedCuePoints(message.Files);
    }
}
