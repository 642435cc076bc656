using System;
using System.Reactive.Linq;
using IxleLia.Framework;
using IxleLia.Services;
using IxleLia.UI.GlobalMessageHandlers;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.GlobalEventHandlers;

/// <summary>
/// Records the paths carried by a missing-files message and then shows a notification panel for
/// them.
/// </summary>
internal class MissingFilesDetectedMessageHandler : GlobalMessageHandler
{
    private readonly Func<MissingFilesNotificationPanel> _panelFactory;

    private readonly IMissingFilesService _missingFilesService;

    private readonly INotificationPanelService _notificationPanelService;

    public MissingFilesDetectedMessageHandler(Messenger messenger, INotificationPanelService notificationPanelService, IMissingFilesService missingFilesService, Func<MissingFilesNotificationPanel> panelFactory)
        : base(messenger)
    {
        _notificationPanelService = notificationPanelService;
        _missingFilesService = missingFilesService;
        _panelFactory = panelFactory;
    }

    protected override void SubscribeToMessages()
    {
        // Marshalled to the dispatcher because the handler creates and shows a UI panel.
        Messenger.Messages<MissingFilesDetectedMessage>()
            .ObserveOnDispatcher()
            .Subscribe(HandleMessage);
    }

    private void HandleMessage(MissingFilesDetectedMessage message)
    {
        _missingFilesService.LogMissingFiles(message.Files);
        // A new panel is built from the factory on each message, so repeated messages each show a
        // fresh one.
        _notificationPanelService.ShowPanel(_panelFactory.Invoke());
    }
}
