using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Services;
using IxleLia.UI.ViewModels.MusicLibraries;

namespace IxleLia.UI.ViewModels
{
	/// <summary>
	/// Sidebar view model that lists the analysis queue, every music library and their collections,
	/// and keeps the selection in step with messenger traffic.
	/// </summary>
	class MusicLibraryListViewModel : Framework.UI.ViewModel
	{
		List<IListViewItemViewModel> _listViewItems;
		readonly ScopedMessenger _localMessenger;
		readonly Messenger _messenger;
		readonly IAnalysisQueueService _analysisQueueService;
		readonly IDialogService _dialogService;
		readonly ILicensingService _licensingService;
		readonly MusicLibraries.AnalysisQueueLibraryViewModel _analysisLibrary;
		bool _hasLoadedForFirstTime;
		readonly ActionThrottler _handleLibraryChangedMessageThrottler;

		public List<MusicLibraries.MusicLibraryViewModel> Libraries { get; set; }

		/// <summary>
		/// Built lazily on first read; later rebuilds only raise PropertyChanged when the sequence
		/// of items actually differs, so unchanged refreshes do not disturb the bound list.
		/// </summary>
		public List<IListViewItemViewModel> ListViewItems
		{
			get
			{
				if (_listViewItems == null)
				{
					_listViewItems = GetListViewItems();
				}

				return _listViewItems;
			}
			private set
			{
				// The first assignment is stored silently because no view has read the list yet.
				if (_listViewItems == null)
				{
					_listViewItems = value;
					return;
				}

				if (!_listViewItems.SequenceEqual(value))
				{
					_listViewItems = value;
					RaisePropertyChanged(nameof(ListViewItems));
				}
			}
		}

		/// <summary>
		/// Order matters: the analysis queue comes first when shown, then libraries, then all
		/// collections flattened library by library.
		/// </summary>
		private List<IListViewItemViewModel> GetListViewItems()
		{
			var lvItems = new List<IListViewItemViewModel>();
			if (_showAnlaysisQueue)
			{
				lvItems.Add(_analysisLibrary);
			}

			lvItems.AddRange(Libraries);
			lvItems.AddRange(Libraries.SelectMany((l) => l.Collections));
			return lvItems;
		}

		void UpdateListViewItems()
		{
			ListViewItems = GetListViewItems();
		}

		/// <summary>
		/// Rebuilt on every read and holds only top-level entries; collections appear under their
		/// library nodes.
		/// </summary>
		public List<ITreeViewItemViewModel> TreeViewItems
		{
			get
			{
				var tvItems = new List<ITreeViewItemViewModel>();
				if (_showAnlaysisQueue)
				{
					tvItems.Add(_analysisLibrary);
				}

				tvItems.AddRange(Libraries);
				return tvItems;
			}
		}

		bool _showAnlaysisQueue = true;
		public bool ShowAnlaysisQueue
		{
			get { return _showAnlaysisQueue; }
			// Toggling the queue changes which item can be selected, so SelectedListItem is
			// re-announced after the list is rebuilt.
			set
			{
				_showAnlaysisQueue = value;
				UpdateListViewItems();
				RaisePropertyChanged(() => SelectedListItem);
			}
		}

		readonly ActionThrottlerContainer _actionThrottlerContainer = new ActionThrottlerContainer(false);

		public MusicLibraryListViewModel(MusicLibraries.IxleLiaLibraryViewModel ixleLiaLibrary, ScopedMessenger localMessenger,
			Messenger messenger, IAnalysisQueueService analysisQueueService, IDialogService dialogService, ILicensingService licensingService)
		{
			// Library change messages are coalesced into one refresh per half second; the
			// container starts on load and stops on unload.
			_handleLibraryChangedMessageThrottler = _actionThrottlerContainer.Create(TimeSpan.FromSeconds(0.5));
			_localMessenger = localMessenger;
			_messenger = messenger;
			_analysisQueueService = analysisQueueService;
			_dialogService = dialogService;
			_licensingService = licensingService;
			_analysisLibrary = new MusicLibraries.AnalysisQueueLibraryViewModel(localMessenger, analysisQueueService);
			Libraries = new List<MusicLibraries.MusicLibraryViewModel>{ixleLiaLibrary};
			// The flat list holds the collections too, so it is rebuilt when a library reloads them.
			foreach (var library in Libraries)
			{
				library.Collections.CollectionChanged += (sender, e) => UpdateListViewItems();
			}
			_hasLoadedForFirstTime = false;
		}

		public bool IsAnalysisEnabled
		{
			get { return _licensingService.IsAnalysisEnabled; }
		}

		private bool _needRefresh = true;

		/// <summary>
		/// Runs on every view load; the subscriptions end when the view is unloaded.
		/// </summary>
		void SetupMessageHandlers()
		{
			// Queues one library refresh straight away so the list is current without waiting for
			// a message.
			_handleLibraryChangedMessageThrottler.Run(HandleLibraryChangedMessage);
			_localMessenger.Messages<SelectedCollectionChangedMessage>()
				.TakeUntil(Unloaded)
				.ObserveOnDispatcher()
				.Subscribe(HandleSelectedCollectionChangedMessage);
			_messenger.Messages<SwitchToAnalysisViewMessage>()
				.TakeUntil(Unloaded)
				.ObserveOnDispatcher()
				.Subscribe(HandleSwitchToAnalysisViewMessage);

			_messenger.Messages<LibraryChangedMessage>().TakeUntil(Unloaded).ObserveOnDispatcher()
				.Subscribe((msg) => _handleLibraryChangedMessageThrottler.Run(HandleLibraryChangedMessage));
		}

		protected override void OnViewUnloaded()
		{
			base.OnViewUnloaded();
			_actionThrottlerContainer.StopAll();
		}

		void HandleSelectedCollectionChangedMessage(SelectedCollectionChangedMessage message)
		{
			SelectedMusicLibrary?.RefreshContextCommands();
			UpdateListViewItems();
			RaisePropertyChanged(() => SelectedListItem);
		}

		void HandleLibraryChangedMessage()
		{
			UpdateListViewItems();
			RaisePropertyChanged(() => SelectedListItem);
			RefreshAllCollections();
		}

		void HandleSwitchToAnalysisViewMessage(SwitchToAnalysisViewMessage message)
		{
			ShowAnlaysisQueue = true;
			SelectAnalysisQueue();
		}

		readonly object _selectedMusicLibraryLock = new object();

		/// <summary>
		/// A library counts as selected if it is itself selected or has a selected collection. When
		/// two qualify, the non-IxleLia one wins; Single throws if more than one non-IxleLia
		/// library qualifies.
		/// </summary>
		public MusicLibraries.MusicLibraryViewModel SelectedMusicLibrary
		{
			get
			{
				lock (_selectedMusicLibraryLock)
				{
					var selectedLibs = Libraries.Where(x => x.IsSelected || x.SelectedCollection != null);
					if (selectedLibs.Count() < 2)
					{
						return selectedLibs.SingleOrDefault();
					}

					return selectedLibs.Single(s => s.LibraryType != LibraryTypes.IxleLia);
				}
			}
		}

		/// <summary>
		/// Clears every item first so the queue ends up as the only selected entry.
		/// </summary>
		private void SelectAnalysisQueue()
		{
			UnselectAll();
			AnalysisQueue.IsSelected = true;
		}

		void UnselectAll()
		{
			foreach (var item in ListViewItems)
			{
				item.IsSelected = false;
			}
		}

		/// <summary>
		/// Single throws if the queue is hidden, which is why the switch handler shows the queue
		/// before selecting it.
		/// </summary>
		IListViewItemViewModel AnalysisQueue
		{
			get { return ListViewItems.Single(l => l.IsAnalysisQueue); }
		}

		public IListViewItemViewModel SelectedListItem
		{
			get { return ListViewItems.FirstOrDefault(l => l.IsSelected); }
		}

		public System.Windows.Input.ICommand DeleteSelectedCollection
		{
			get { return Commands.GetOrCreateCommand(HandleDeleteSelectedCollection); }
		}

		/// <summary>
		/// Does nothing when no library, or a library that is not editable, is selected.
		/// </summary>
		void HandleDeleteSelectedCollection()
		{
			(SelectedMusicLibrary as MusicLibraries.EditableMusicLibraryViewModel)?.HandleDeleteSelectedCollection();
		}

		protected override void OnViewLoaded()
		{
			base.OnViewLoaded();
			SetupMessageHandlers();
			_actionThrottlerContainer.StartAll();
			if (_needRefresh)
			{
				RefreshAllCollections();
			}

			// The one-second delay gives the view time to build before the IxleLia library is
			// expanded and, when nothing else is selected, selected. The continuation runs on the
			// UI thread, which the bound properties need.
			if (!_hasLoadedForFirstTime)
			{
				Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(task =>
				{
					var ixleLiaLibrary = Libraries.Single(x => x.LibraryType == LibraryTypes.IxleLia);
					ixleLiaLibrary.IsExpanded = true;
					if (SelectedMusicLibrary == null)
					{
						ixleLiaLibrary.IsSelected = true;
					}

					_hasLoadedForFirstTime = true;
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		/// <summary>
		/// Returns null rather than a task when the view is not loaded; the refresh is then
		/// deferred until the next load through _needRefresh.
		/// </summary>
		Task RefreshAllCollections()
		{
			if (!IsViewLoaded)
			{
				_needRefresh = true;
				return null;
			}

			_needRefresh = false;
			var tasks = new List<Task>();
			foreach (var library in Libraries)
			{
				tasks.Add(library.RefreshCollections());
			}

			return Task.WhenAll(tasks);
		}

		/// <summary>
		/// Only an UnauthorizedAccessException thrown while starting AddFiles is caught here;
		/// failures inside the task are reported by the progress dialog.
		/// </summary>
		public void AnalyzeFiles(IEnumerable<string> files, LibraryTypes type, Guid? collectionId)
		{
			try
			{
				var addFilesTask = _analysisQueueService.AddFiles(files, type, collectionId);
				_dialogService.ShowProgressAndReportErrors(addFilesTask, "Adding files to queue");
			}
			catch (UnauthorizedAccessException)
			{
				_dialogService.ShowErrorMessage("Could not access data folder.");
			}
		}

		/// <summary>
		/// Each folder gets its own progress dialog and error handling, so one unreadable folder
		/// does not stop the rest.
		/// </summary>
		public void AnalyzeFolders(IEnumerable<string> folderPaths, LibraryTypes type, Guid? collectionId)
		{
			foreach (string folderPath in folderPaths)
			{
				AnalyzeFolder(folderPath, type, collectionId);
			}
		}

		public void AnalyzeFolder(string folderPath, LibraryTypes type, Guid? collectionId)
		{
			try
			{
				var addFolderTask = _analysisQueueService.AddFolder(folderPath, type, collectionId);
				_dialogService.ShowProgressAndReportErrors(addFolderTask, "Adding files to queue");
			}
			catch (System.IO.DirectoryNotFoundException)
			{
				_dialogService.ShowErrorMessage("The directory " + folderPath + " could not be opened.");
			}
			catch (UnauthorizedAccessException)
			{
				_dialogService.ShowErrorMessage("Could not access data folder.");
			}
		}
	}
}
