/*
 * Derives from SearchResultsViewModel and adds no members, so all of its behaviour is inherited.
 * Its constructor takes eighteen dependencies and passes them to the base constructor in the same
 * order.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Query;
using IxleLia.Services;
using IxleLia.UI.Helpers;
using IxleLia.UI.ViewModels.MusicLibraries;
using Song = IxleLia.Data.Song;

namespace IxleLia.UI.ViewModels
{
	/// <summary>
	/// Adds nothing of its own; every dependency is passed straight to SearchResultsViewModel.
	/// </summary>
	public class SearchResultsAnalyzeViewModel : SearchResultsViewModel
	{
		/// <summary>
		/// The argument list mirrors the parameter list one to one, so any change to the base
		/// constructor's parameters has to be made here as well. pianoFactory is passed on without
		/// being called.
		/// </summary>
		public SearchResultsAnalyzeViewModel(ICollectionManager collectionManager, Messenger messenger, ScopedMessenger localMessenger,
			QueuedFilesService queuedFilesService, IBackgroundQueryManager backgroundQueryManager, IAnalysisQueueService analysisQueueService,
			IDialogService dialogService, ISettingsProvider settingsProvider, IExportService exportService, ITempoPresenter tempoPresenter,
			IMashupService mashupService, ISongGridColumnHelper songGridColumnHelper, IAddFilesService addFilesService, SubscriptionService subscriptionService,
			ILicensingService licensingService, IFileNameParser fileNameParser, CuePointDev.CuePointDevService cuePointDevService,
			System.Func<System.Guid?, PianoKeyViewModel> pianoFactory)
			: base(collectionManager, messenger, localMessenger, queuedFilesService, backgroundQueryManager, analysisQueueService, dialogService, settingsProvider,
			exportService, tempoPresenter, mashupService, songGridColumnHelper, addFilesService, subscriptionService, licensingService, fileNameParser, cuePointDevService, pianoFactory)
		{

		}
	}
}
