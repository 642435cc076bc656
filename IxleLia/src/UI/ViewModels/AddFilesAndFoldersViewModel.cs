/*
 * Backs the controls that start adding tracks. One command opens the add-files window and the
 * other opens the iTunes playlist import dialog. A subscription on the local messenger records
 * which collection is selected, and that value is given to the add-files view model when the
 * window is created. Whether adding is enabled follows the licensing service's analysis flag.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using IxleLia.Data;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
	public class AddFilesAndFoldersViewModel : ViewModel
	{
		readonly IDialogService _dialogService;
		readonly ILicensingService _licensingService;
		readonly IAddFilesService _addFilesService;
		/// <summary>
		/// Null means files are added without a collection. It is written only by the selection
		/// subscription on the dispatcher and read when the add-files window is created.
		/// </summary>
		Guid? _currentlySelectedCollection;

		public AddFilesAndFoldersViewModel(IDialogService dialogService, ILicensingService licensingService,
			ScopedMessenger localMessenger, IAddFilesService addFilesService)
		{
			_dialogService = dialogService;
			_licensingService = licensingService;
			_addFilesService = addFilesService;
			// IsAddingTracksEnabled is re-announced whenever the licensing service's
			// IsAnalysisEnabled changes.
			ConnectPropertyNotifications(_licensingService, s => s.IsAnalysisEnabled, () => IsAddingTracksEnabled);

			// The subscription lasts until Unloaded signals, and ObserveOnDispatcher runs the
			// handler on the UI thread so the field is not written from the messenger's thread.
			localMessenger.Messages<SelectedCollectionChangedMessage>().TakeUntil(Unloaded).ObserveOnDispatcher().Subscribe(msg =>
			{
				// Reset on every selection change; the target is kept only for editable IxleLia
				// collections, so other selections add files without a collection.
				_currentlySelectedCollection = null;
				if (msg.LibraryType == LibraryTypes.IxleLia && msg.IsSelectionEditable)
				{
					_currentlySelectedCollection = msg.CollectionId;
				}
			});
		}

		public bool IsAddingTracksEnabled
		{
			get { return _licensingService.IsAnalysisEnabled; }
		}

		public ICommand AddFileCommand
		{
			get { return Commands.GetOrCreateCommand<ICommand>(() => AddFileCommand, HandleAddFileCommand); }
		}

		public ICommand ImportITunesPlaylistsCommand
		{
			get { return Commands.GetOrCreateCommand<ICommand>(() => ImportITunesPlaylistsCommand, HandleImportITunesPlaylistsCommand); }
		}

		void HandleImportITunesPlaylistsCommand()
		{
			_dialogService.ShowDialogForViewModel(new ITunesImportViewModel());
		}

		void HandleAddFileCommand()
		{
			// The nullable Guid is passed by value, so the window keeps the collection that was
			// selected when it opened, even if the selection changes afterwards.
			var vm = new AddFilesDialogViewModel(_dialogService, _addFilesService, _currentlySelectedCollection);
			_dialogService.ShowWindowForViewModel(vm);
		}
	}
}
