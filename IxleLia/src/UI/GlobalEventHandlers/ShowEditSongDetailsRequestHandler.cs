/*
 * Opens the "Edit song details" dialog for the song a page asks for, able to step through that
 * page's results.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using IxleLia.Framework;
using IxleLia.Messages;
using IxleLia.Services;
using IxleLia.UI.GlobalMessageHandlers;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.GlobalEventHandlers;

internal class ShowEditSongDetailsRequestHandler : GlobalMessageHandler
{
    private readonly IDialogService _dialogService;
    private readonly Func<Guid, IList<Guid>, EditSongDetailsDialogViewModel> _dialogFactory;

    public ShowEditSongDetailsRequestHandler(Messenger messenger, IDialogService dialogService, Func<Guid, IList<Guid>, EditSongDetailsDialogViewModel> dialogFactory)
        : base(messenger)
    {
        _dialogService = dialogService;
        _dialogFactory = dialogFactory;
    }

    protected override void SubscribeToMessages()
    {
        // The dialog is modal and shown from the UI thread.
        Messenger.Messages<ShowEditSongDetailsMessage>()
            .ObserveOnDispatcher()
            .Subscribe(HandleMessage);
    }

    private void HandleMessage(ShowEditSongDetailsMessage message)
    {
        _dialogService.ShowDialogForViewModel(_dialogFactory(message.SongId, message.SearchResultsSongIds ?? new List<Guid> { message.SongId }));
    }
}
