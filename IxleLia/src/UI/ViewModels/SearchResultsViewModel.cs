using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.IconPacks;

using IxleLia.Audio.Traktor;
using IxleLia.CuePointDev;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.Collections;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.ProgressReporting;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Query;
using IxleLia.Services;
using IxleLia.UI.Helpers;
using IxleLia.UI.Views;

using NHibernate;
using NHibernate.Criterion;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Base class for the search results view model.
    /// </summary>
    public abstract class SearchResultsViewModel : ViewModel, ISongsWithAudioIssuesFilePathsProvider
    {
        public event EventHandler<EventArgs> ScrollSelectionIntoViewRequested;

        private readonly ICollectionManager _collectionManager;
        private readonly Messenger _messenger;
        private readonly ScopedMessenger _localMessenger;
        private readonly IBackgroundQueryManager _backgroundQueryManager;
        private readonly IDialogService _dialogService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ISongGridColumnHelper _songGridColumnHelper;
        private readonly IAddFilesService _addFilesService;
        private readonly SubscriptionService _subscriptionService;
        private readonly ILicensingService _licensingService;
        private readonly IFileNameParser _fileNameParser;
        // State for search results.
        private string _searchText;
        private CamelotKey _selectedKey;
        private readonly IExportService _exportService;
        private readonly ITempoPresenter _tempoPresenter;
        private readonly IMashupService _mashupService;
        private IAnalysisQueueService _analysisQueueService;
        private readonly CuePointDevService _cuePointDevService;
        private readonly Func<Guid?, PianoKeyViewModel> _pianoFactory;

        private Guid? _currentCollectionId;
        private IList<int> _currentEnergyLevels;
        private CollectionType _currentCollectionType;
        private LibraryTypes _currentSelectedLibrary;
        private bool _isLoadingResults;
        private BackgroundQueryResult<object[]> _currentQuery;
        private bool _isAnalysisSelected;

        private bool _areResultsInitiallyLoaded;
        private readonly ActionThrottler _refreshResultsThrottler;

        private const int LongLoadMilliseconds = 250;
        private readonly ActionThrottlerContainer _actionThrottlerContainer = new ActionThrottlerContainer(false);
        private bool _viewChanged;
        private bool _isLoadTakingLong;
        private Timer _loadingTimer;

        private bool _isSelectionSynchronizing;
        private SteppedProgressReporter _synchronizationProgressReporter;

        private bool _isSelectionErrored;
        private string _errorMesage;

        private int _synchronizationOverallProgress;
        private int _synchronizationStepProgress;
        private int _synchronizationStepNumber;
        private int _synchronizationTotalSteps;
        private string _synchronizationStepDescription;

        private bool _isCurrentCollectionEditable;

        private double _titleColumnWidth;
        private double _artistColumnWidth;
        private double _camelotKeyColumnWidth;
        private double _regularKeyColumnWidth;
        private double _tempoColumnWidth;
        private double _energyColumnWidth;
        private double _cuePointsColumnWidth;
        private double _clippedPeaksColumnWidth;
        private double _volumeColumnWidth;
        private double _artworkColumnWidth;
        private double _fileNameColumnWidth;
        private double _dateAddedColumnWidth;
        private double _genreColumnWidth;
        private double _AlbumColumnWidth;
        private double _groupingColumnWidth;
        private double _yearColumnWidth;
        private double _statusColumnWidth;

        private bool _isTitleColumnEnabled;
        private bool _isArtistColumnEnabled;
        private bool _isIsArtworkColumnEnabled;
        private bool _isFileNameColumnEnabled;
        private bool _isDateAddedColumnEnabled;
        private bool _isGenreColumnEnabled;
        private bool _isAlbumColumnEnabled;
        private bool _isGroupingColumnEnabled;
        private bool _isYearColumnEnabled;
        private bool _isStatusColumnEnabled;
        private bool _isCamelotKeyColumnEnabled;
        private bool _isEnergyColumnEnabled;
        private bool _isCuePointsColumnEnabled;
        private bool _isVolumeColumnEnabled;
        private bool _isTempoColumnEnabled;
        private bool _isClippedPeaksEnabled;
        private string _referenceKeyFormatColumnHeaderText;

        public QueuedFilesService QueuedFilesService { get; }
        public bool CueDevMode => _settingsProvider.CueDevMode;
        private Dictionary<string, Action<double>> _columnWidthSetterLookup = new Dictionary<string, Action<double>>();
        private Dictionary<string, Action<bool>> _isColumnEnabledSetterLookup = new Dictionary<string, Action<bool>>();
        private bool _isFirstTimeViewLoaded = true;
        private bool _isEntireLibrarySelected;
        private bool _needRefresh;
        private bool _changedFilters;
        List<ReadTagsErrorMessage> _readTagErrors = new List<ReadTagsErrorMessage>();

        public SearchResultsViewModel(ICollectionManager collectionManager,
                                      Messenger messenger,
                                      ScopedMessenger localMessenger,
                                      QueuedFilesService queuedFilesService,
                                      IBackgroundQueryManager backgroundQueryManager,
                                      IAnalysisQueueService analysisQueueService,
                                      IDialogService dialogService,
                                      ISettingsProvider settingsProvider,
                                      IExportService exportService,
                                      ITempoPresenter tempoPresenter,
                                      IMashupService mashupService,
                                      ISongGridColumnHelper songGridColumnHelper,
                                      IAddFilesService addFilesService,
                                      SubscriptionService subscriptionService,
                                      ILicensingService licensingService,
                                      IFileNameParser fileNameParser,
                                      CuePointDevService cuePointDevService,
                                      Func<Guid?, PianoKeyViewModel> pianoFactory)
        {
            _collectionManager = collectionManager;
            _messenger = messenger;
            _localMessenger = localMessenger;
            _backgroundQueryManager = backgroundQueryManager;
            _dialogService = dialogService;
            _settingsProvider = settingsProvider;
            _exportService = exportService;
            _tempoPresenter = tempoPresenter;
            _mashupService = mashupService;
            QueuedFilesService = queuedFilesService;
            _analysisQueueService = analysisQueueService;
            _songGridColumnHelper = songGridColumnHelper;
            _addFilesService = addFilesService;
            _subscriptionService = subscriptionService;
            _licensingService = licensingService;
            _fileNameParser = fileNameParser;
            _cuePointDevService = cuePointDevService;
            _pianoFactory = pianoFactory;
            _settingsProvider.PropertyChanged += SettingsProvider_PropertyChanged;
            // Refresh requests are throttled to one every half second.
            _refreshResultsThrottler = _actionThrottlerContainer.Create(TimeSpan.FromSeconds(0.5));

            SongSelection = new ItemSelection<QueuedFile>();
            QueuedFilesService.QueuedFiles = new BulkUpdateObservableCollection<QueuedFile>();

            this.ConnectPropertyNotificationsToSelectionChanged(SongSelection, () => SelectedFile);
            this.ConnectPropertyNotifications(_licensingService, s => s.IsAnalysisEnabled, () => IsAddingTracksEnabled);

            SongSelection.SelectionChanged += (o, e) => { OnSongSelectionChanged(); };

            HideableColumns = new ObservableCollection<SongColumn>();
            HideableColumns.AddRange(_songGridColumnHelper.GetHideableColumns());
            SetupColumnWidthSetterLookup();
            SetupColumnsEnabledLookup();
            SetupLoadingTimer();
        }

        /// <summary>
        /// Key format changes also affect whether the reference key column is enabled and how wide
        /// it is, so those are raised too.
        /// </summary>
        private void SettingsProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISettingsProvider.KeySummaryFormat))
            {
                RaisePropertyChanged(() => KeySummaryFormat);
                RaisePropertyChanged(() => IsReferenceKeyColumnEnabled);
                RaisePropertyChanged(() => ReferenceKeyColumnWidth);
            }

            if (e.PropertyName == nameof(ISettingsProvider.ReferenceKeySummaryFormat))
            {
                RaisePropertyChanged(() => ReferenceKeySummaryFormat);           
            }

            if (e.PropertyName == nameof(ISettingsProvider.TempoPrecision))
            {
                RaisePropertyChanged(() => TempoPresenter);
            }
        }

        /// <summary>
        /// Sets up the action that will need to be called when changing the width of a grid column.
        /// Used to display/hide columns.
        /// </summary>
        private void SetupColumnWidthSetterLookup()
        {
            _columnWidthSetterLookup.Add("Artist", (width) => ArtistColumnWidth = width);
            _columnWidthSetterLookup.Add("Cover Art", (width) => ArtworkColumnWidth = width);
            _columnWidthSetterLookup.Add("File", (width) => FileNameColumnWidth = width);
            _columnWidthSetterLookup.Add("Title", (width) => TitleColumnWidth = width);
            _columnWidthSetterLookup.Add("Key", (width) => KeyColumnWidth = width);
            _columnWidthSetterLookup.Add("Reference Key", (width) => ReferenceKeyColumnWidth = width);
            _columnWidthSetterLookup.Add("DateAdded", (width) => DateAddedColumnWidth = width);
            _columnWidthSetterLookup.Add("Status", (width) => StatusColumnWidth = width);
            _columnWidthSetterLookup.Add("Energy", (width) => EnergyColumnWidth = width);
            _columnWidthSetterLookup.Add("CuePoints", (width) => CuePointsColumnWidth = width);
            _columnWidthSetterLookup.Add("ClippedPeaks", (width) => ClippedPeaksColumnWidth = width);
            _columnWidthSetterLookup.Add("Volume", (width) => VolumeColumnWidth = width);
            _columnWidthSetterLookup.Add("Tempo", (width) => TempoColumnWidth = width);
            _columnWidthSetterLookup.Add("Genre", (width) => GenreColumnWidth = width);
            _columnWidthSetterLookup.Add("Album", (width) => AlbumColumnWidth = width);
            _columnWidthSetterLookup.Add("Grouping", (width) => GroupingColumnWidth = width);
            _columnWidthSetterLookup.Add("Year", (width) => YearColumnWidth = width);
        }

        /// <summary>
        /// Sets up the action that will need to be called when changing the visibility of a grid column.
        /// Used to display/hide columns.
        /// </summary>
        private void SetupColumnsEnabledLookup()
        {
            _isColumnEnabledSetterLookup.Add("Artist", (isEnabled) => IsArtistColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Cover Art", (isEnabled) => IsArtworkColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("File", (isEnabled) => IsFileNameColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Title", (isEnabled) => IsTitleColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Key", (isEnabled) => IsKeyColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Reference Key", (isEnabled) => { /* columnEnabled already handled in getter */ });
            _isColumnEnabledSetterLookup.Add("DateAdded", (isEnabled) => IsDateAddedColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Status", (isEnabled) => IsStatusColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Energy", (isEnabled) => IsEnergyColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("CuePoints", (isEnabled) => IsCuePointsColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("ClippedPeaks", (isEnabled) => IsClippedPeaksColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Volume", (isEnabled) => IsVolumeColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Tempo", (isEnabled) => IsTempoColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Genre", (isEnabled) => IsGenreColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Album", (isEnabled) => IsAlbumColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Grouping", (isEnabled) => IsGroupingColumnEnabled = isEnabled);
            _isColumnEnabledSetterLookup.Add("Year", (isEnabled) => IsYearColumnEnabled = isEnabled);

        }
        /// <summary>
        /// Sets up timer used to toggle whether or not the loading status bar is displayed.
        /// </summary>
        private void SetupLoadingTimer()
        {
            _loadingTimer = new Timer();
            _loadingTimer.Interval = LongLoadMilliseconds;
            _loadingTimer.Elapsed += OnLoadingTimerElapsed;
        }
        public ObservableCollection<SongColumn> HideableColumns { get; set; }
        public bool IsAddingTracksEnabled => _licensingService.IsAnalysisEnabled;
        
        /// <summary>
        /// The default view over QueuedFiles is the one the grid sorts and filters, so positions
        /// read from it follow what is on screen.
        /// </summary>
        public ListCollectionView SongsView => CollectionViewSource.GetDefaultView(QueuedFilesService.QueuedFiles) as ListCollectionView;
        public QueuedFile SelectedFile => SongSelection.FirstOrDefault();
        /// <summary>
        /// The loading indicator appears only while the list is empty, a load has lasted more than
        /// LongLoadMilliseconds, and the load came from a view or filter change. It is never shown
        /// during library synchronization, which has its own progress display.
        /// </summary>
        public bool ShowLoadingResults => !QueuedFilesService.QueuedFiles.Any()
                                            && IsLoadingResults
                                            && _isLoadTakingLong
                                            && !IsSelectionSynchronizing
                                            && ViewChanged;
        
        private bool ViewChanged
        {
            get { return _viewChanged; }
            set
            {
                if (_viewChanged != value)
                {
                    _viewChanged = value;
                    RaisePropertyChanged(() => ShowLoadingResults);
                }
            }
        }
        private bool IsLoadingResults
        {
            get { return _isLoadingResults; }
            set
            {
                // Starting or stopping the timer here keeps _isLoadTakingLong tied to the current
                // load. Ending a load resets it, so the next load waits another 250 ms before the
                // indicator shows.
                _isLoadingResults = value;
                if (_isLoadingResults)
                {
                    BeginLongLoadingTimer();
                }
                else
                {
                    EndLongLoadingTimer();
                }
                RaisePropertyChanged(() => ShowLoadingResults);
            }
        }
        private void BeginLongLoadingTimer()
        {
            _loadingTimer.Start();
        }
        private void EndLongLoadingTimer()
        {
            _loadingTimer.Stop();
            _isLoadTakingLong = false;
            RaisePropertyChanged(() => ShowLoadingResults);
        }
        /// <summary>
        /// Runs on a timer thread. It only sets the flag and raises the change notification for the
        /// indicator.
        /// </summary>
        private void OnLoadingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _isLoadTakingLong = true;
            RaisePropertyChanged(() => ShowLoadingResults);
        }
        public bool SearchResultsEmpty => _areResultsInitiallyLoaded && !QueuedFilesService.QueuedFiles.Any();
        public bool IsFiltering => !string.IsNullOrWhiteSpace(_searchText) || (_selectedKey != null && _selectedKey != CamelotKey.None);
        
        public string PlayContextMenuLabel => _settingsProvider.PlaySongsImmediately ? "Play Song" : "Display Song in Viewer";
        
        /// <summary>
        /// Whether or not editing is allowed in the current view; all songs in this view shuld be analyzed.
        /// </summary>
        public bool IsEditAllowed
        {
            get
            {
                // A null selection allows editing. Otherwise every selected row needs a song, and
                // an empty selection passes.
                if (SongSelection != null)
                {
                    if (SongSelection != null)
                    {
                        return SongSelection.All(s => s.Song != null);
                    }
                    return false;
                }
                return true;
            }
        }
        public bool IsDeleteAllowed => IsCurrentCollectionEditable && SongSelection != null;
        public bool AnySelectedSongsUnAnalyzed
        {
            get
            {
                if (SongSelection != null)
                {
                    return SongSelection.Any(f => !f.IsAnalyzed);

                }
                return false;
            }
        }

        public bool AllSelectedSongsAnalyzed
        {
            get
            {
                if (SongSelection != null)
                {
                    return SongSelection.All(f => f.IsAnalyzed);
                }
                return false;
            }
        }
        public bool IsAvailbleForEditOrReAnalyze => IsEditAllowed || AllSelectedSongsAnalyzed;
        
        public bool IsExportEnabled => SongSelection != null && (_settingsProvider.ExportToTraktor || _settingsProvider.ExportToSerato || _settingsProvider.ExportToPioneer);

        public KeyFormat? KeySummaryFormat
        {
            get { return _settingsProvider.KeySummaryFormat; }
            set
            {
                if (value != null) _settingsProvider.KeySummaryFormat = value.Value;
            }
        }
        public ReferenceKeyFormat? ReferenceKeySummaryFormat
        {
            get { return _settingsProvider.ReferenceKeySummaryFormat; }
            set
            {
                if (value != null) _settingsProvider.ReferenceKeySummaryFormat = value.Value;
            }
        }
        public LibraryTypes SelectedLibrary
        {
            get { return _currentSelectedLibrary; }
            set
            {
                _currentSelectedLibrary = value;
                RaisePropertyChanged(() => SelectedLibrary);
            }
        }
        public bool IsCurrentCollectionEditable
        {
            get { return _isCurrentCollectionEditable; }
            set
            {
                _isCurrentCollectionEditable = value;
                RaisePropertyChanged(() => IsCurrentCollectionEditable);
                RaisePropertyChanged(() => IsEditAllowed);
            }
        }
        public bool IsSelectionSynchronizing
        {
            get { return _isSelectionSynchronizing; }
            set
            {
                _isSelectionSynchronizing = value;
                RaisePropertyChanged(() => IsSelectionSynchronizing);
            }
        }
        public bool IsSelectionErrored
        {
            get { return _isSelectionErrored; }
            set
            {
                _isSelectionErrored = value;
                RaisePropertyChanged(() => IsSelectionErrored);
            }
        }
        public string ErrorMessage
        {
            get { return _errorMesage; }
            set
            {
                _errorMesage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }
        public int SynchronizationOverallProgress
        {
            get { return _synchronizationOverallProgress; }
            set
            {
                _synchronizationOverallProgress = value;
                RaisePropertyChanged(() => SynchronizationOverallProgress);
            }
        }
        public int SynchronizationStepProgress
        {
            get { return _synchronizationStepProgress; }
            set
            {
                _synchronizationStepProgress = value;
                RaisePropertyChanged(() => SynchronizationStepProgress);
            }
        }
        public int SynchronizationStepNumber
        {
            get { return _synchronizationStepNumber; }
            set
            {
                _synchronizationStepNumber = value;
                RaisePropertyChanged(() => SynchronizationStepNumber);
            }
        }
        public int SynchronizationTotalSteps
        {
            get { return _synchronizationTotalSteps; }
            set
            {
                _synchronizationTotalSteps = value;
                RaisePropertyChanged(() => SynchronizationTotalSteps);
            }
        }
        public string SynchronizationStepDescription
        {
            get { return _synchronizationStepDescription; }
            set
            {
                _synchronizationStepDescription = value;
                RaisePropertyChanged(() => SynchronizationStepDescription);
            }
        }
        public int ClippedPeaksTotal => QueuedFilesService.QueuedFiles.Where(q => q.Song != null).Sum(q => q.Song.FixableClippedPeaksCount);

        public int SongsTooLoudCount => QueuedFilesService.QueuedFiles.Where(q => q.Song != null).Count(q => q.Song.IsTooLoud);

        public int SongsTooQuietCount => QueuedFilesService.QueuedFiles.Where(q => q.Song != null).Count(q => q.Song.IsTooQuiet);

        public int AnalyzedFilesCount => QueuedFilesService.QueuedFiles.Count(q => q.IsAnalyzed);

        public ITempoPresenter TempoPresenter => _tempoPresenter;
        
        public double TitleColumnWidth
        {
            get { return _titleColumnWidth; }
            set
            {
                _titleColumnWidth = value;
                RaisePropertyChanged(() => TitleColumnWidth);
            }
        }

        public double ArtistColumnWidth
        {
            get { return _artistColumnWidth; }
            set
            {
                _artistColumnWidth = value;
                RaisePropertyChanged(() => ArtistColumnWidth);
            }
        }

        public double KeyColumnWidth
        {
            get { return _camelotKeyColumnWidth; }
            set
            {
                _camelotKeyColumnWidth = value;
                RaisePropertyChanged(() => KeyColumnWidth);
            }
        }
        public double ReferenceKeyColumnWidth
        {
            // When the reference key column is disabled by the key format settings, the width
            // reads as 0 but the stored width is kept for when it is enabled again.
            get { return IsReferenceKeyColumnEnabled ? _regularKeyColumnWidth : 0; }
            set
            {
                _regularKeyColumnWidth = value;
                RaisePropertyChanged(() => ReferenceKeyColumnWidth);
            }
        }
        public double TempoColumnWidth
        {
            get { return _tempoColumnWidth; }
            set
            {
                _tempoColumnWidth = value;
                RaisePropertyChanged(() => TempoColumnWidth);
            }
        }
        public double EnergyColumnWidth
        {
            get { return _energyColumnWidth; }
            set
            {
                _energyColumnWidth = value;
                RaisePropertyChanged(() => EnergyColumnWidth);
            }
        }
        public double CuePointsColumnWidth
        {
            get { return _cuePointsColumnWidth; }
            set
            {
                _cuePointsColumnWidth = value;
                RaisePropertyChanged(() => CuePointsColumnWidth);
            }
        }
        public double ClippedPeaksColumnWidth
        {
            get { return _clippedPeaksColumnWidth; }
            set
            {
                _clippedPeaksColumnWidth = value;
                RaisePropertyChanged(() => ClippedPeaksColumnWidth);
            }
        }
        public double VolumeColumnWidth
        {
            get { return _volumeColumnWidth; }
            set
            {
                _volumeColumnWidth = value;
                RaisePropertyChanged(() => VolumeColumnWidth);
            }
        }
        public double ArtworkColumnWidth
        {
            get { return _artworkColumnWidth; }
            set
            {
                _artworkColumnWidth = value;
                RaisePropertyChanged(() => ArtworkColumnWidth);
            }
        }
        public double FileNameColumnWidth
        {
            get { return _fileNameColumnWidth; }
            set
            {
                _fileNameColumnWidth = value;
                RaisePropertyChanged(() => FileNameColumnWidth);
            }
        }
        public double DateAddedColumnWidth
        {
            get { return _dateAddedColumnWidth; }
            set
            {
                _dateAddedColumnWidth = value;
                RaisePropertyChanged(() => DateAddedColumnWidth);
            }
        }
        public double GenreColumnWidth
        {
            get { return _genreColumnWidth; }
            set
            {
                _genreColumnWidth = value;
                RaisePropertyChanged(() => GenreColumnWidth);
            }
        }
        public double AlbumColumnWidth
        {
            get { return _AlbumColumnWidth; }
            set
            {
                _AlbumColumnWidth = value;
                RaisePropertyChanged(() => AlbumColumnWidth);
            }
        }
        public double GroupingColumnWidth
        {
            get { return _groupingColumnWidth; }
            set
            {
                _groupingColumnWidth = value;
                RaisePropertyChanged(() => GroupingColumnWidth);
            }
        }
        public double YearColumnWidth
        {
            get { return _yearColumnWidth; }
            set
            {
                _yearColumnWidth = value;
                RaisePropertyChanged(() => YearColumnWidth);
            }
        }
        public double StatusColumnWidth
        {
            get { return _statusColumnWidth; }
            set
            {
                _statusColumnWidth = value;
                RaisePropertyChanged(() => StatusColumnWidth);
            }
        }

        /// <summary>
        /// Command to displays current song selection.
        /// </summary>
        public ICommand DisplaySelectedSong
        {
            get
            {
                return Commands.GetOrCreateCommand(() => DisplaySelectedSong, HandleDisplaySelectedSong);
            }
        }

        /// <summary>
        /// Command to analyze current song selection.
        /// </summary>
        public ICommand AnalyseSelectedSongs
        {
            get
            {
                return Commands.GetOrCreateCommand(HandleAnalyzeSelectedSongs);
            }
        }

        /// <summary>
        /// Command to show the song editor for current song selection.
        /// </summary>
        public ICommand ShowSongEditor
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ShowSongEditor, HandleShowSongEditor);
            }
        }

        /// <summary>
        /// Command to open the piano beside the results for the current song selection.
        /// </summary>
        public ICommand ShowPiano
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ShowPiano, HandleShowPiano);
            }
        }

        /// <summary>
        /// Command to export the current song selection.
        /// </summary>
        public ICommand ExportSongs
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ExportSongs, HandleExportSongs);
            }
        }

        /// <summary>
        /// Command to prompt for deletion of the current song selection.
        /// </summary>
        public ICommand PromptDeleteSelectedSong
        {
            get
            {
                return Commands.GetOrCreateCommand(() => PromptDeleteSelectedSong, HandleDeleteSelectedSong);
            }
        }

        /// <summary>
        /// Command to reanalyze the current song selection.
        /// </summary>
        public ICommand ReanalyseSelectedSong
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ReanalyseSelectedSong,
                                                   HandleReanalyseSelectedSongs,
                                                   EventDrivenDynamicCondition.CreateForPropertyChanged(this, () => _licensingService.IsAnalysisEnabled));
            }
        }

        /// <summary>
        /// Command to apply tags to the current song selection, based on analysis results.
        /// </summary>
        public ICommand RetagSelectedSong
        {
            get
            {
                return Commands.GetOrCreateCommand(() => RetagSelectedSong, HandleRetagSelectedSongs);
            }
        }

        /// <summary>
        /// Command to export apply tags and export the currently selected song.
        /// </summary>
        public ICommand ExportSelectedSongs
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ExportSelectedSongs, HandleExportSelectedSongs);
            }
        }

        /// <summary>
        /// Command to remove exported cue points of the current song selection from external applications.
        /// </summary>
        public ICommand RemoveExportedCuePoints
        {
            get
            {
                return Commands.GetOrCreateCommand(() => RemoveExportedCuePoints, HandleRemoveExportedCuePoints);
            }
        }

        /// <summary>
        /// Command to show song in Windows Explorer.
        /// </summary>
        public ICommand ShowSongInExplorer
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ShowSongInExplorer, HandleShowSongInExplorer);
            }
        }

        /// <summary>
        /// Command copy the artist and title to the clipboard.
        /// </summary>
        public ICommand CopyArtistAndTitle {
            get
            {
                return Commands.GetOrCreateCommand(() => CopyArtistAndTitle, HandleCopyArtistAndTitle);
            }
        }

            /// <summary>
            /// Command to enable dev cue point testing
            /// </summary>
        public ICommand TestCuePointDetection
        {
            get
            {
                return Commands.GetOrCreateCommand(() => TestCuePointDetection, HandleTestCuePointDetection);
            }
        }

        /// <summary>
        /// Command to open Mashup with 20 selected songs.
        /// </summary>
        public ICommand OpenMashupWithSelectedSongs
        {
            get
            {
                // Takes the first 20 selected rows before dropping those without a song, so fewer
                // than 20 files may be opened.
                return Commands.GetOrCreateCommand(() => OpenMashupWithSelectedSongs, () => _mashupService.OpenMashupWithFiles(SongSelection.Take(20).Where(s => s.Song != null).Select(s => s.Song.File).ToArray()));
            }
        }

        /// <summary>
        /// Command to remove keys and energy from file name.
        /// </summary>
        public ICommand RemoveKeysFromFileName
        {
            get
            {
                return Commands.GetOrCreateCommand(() => RemoveKeysFromFileName, HandleRemoveKeysFromFileName);
            }
        }

        /// <summary>
        /// Command to remove keys and energy from ID3v2 tags.
        /// </summary>
        public ICommand RemoveKeysFromTags
        {
            get
            {
                return Commands.GetOrCreateCommand(() => RemoveKeysFromTags, HandleRemoveKeysFromTags);
            }
        }

        /// <summary>
        /// Command to scan for moved or deleted files.
        /// </summary>
        public ICommand ScanForMovedOrDeletedFiles
        {
            get
            {
                return Commands.GetOrCreateCommand(() =>
                {
                    _messenger.Publish(new ScanForMovedOrDeletedFilesCommand());
                });
            }
        }

        /// <summary>
        /// Command to show or hide a specific song column, and to save this preference
        /// in a user config file.
        /// </summary>
        public ICommand ShowHideSelectedColumn
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ShowHideSelectedColumn, columnSelected => {
                    var songColumn = (SongColumn)columnSelected;
                    ShowHideColumn(songColumn);
                    _settingsProvider.SetSongColumnVisibility(songColumn.Name, songColumn.IsVisible);
                });
            }
        }

        /// <summary>
        /// Command to open the dialog to select files to analyze.
        /// </summary>
        public ICommand ShowAddFilesDialogCommand
        {
            get
            {
                return Commands.GetOrCreateCommand(() => ShowAddFilesDialogCommand, HandleShowAddFilesDialogCommand, EventDrivenDynamicCondition.CreateForPropertyChanged(this, () => IsAddingTracksEnabled));
            }
        }

        /// <summary>
        /// Displays dialog for selecting files to add and adds all selected files
        /// to the current collection.
        /// </summary>
        private void HandleShowAddFilesDialogCommand()
        {
            _dialogService.ShowChooseFilesDialog(CommonConstants.AudioFileExtensionsFilterSpecification, true)
                          .WhenHasValue(files => {
                              _addFilesService.AddFiles(files, _currentCollectionId);
                          });
        }

        public void RefreshColumnVisibility()
        {
            foreach (var column in _settingsProvider.SongColumnSettings)
            {
                ShowHideColumn(column);
            }

            HideableColumns = new ObservableCollection<SongColumn>();
            HideableColumns.AddRange(_songGridColumnHelper.GetHideableColumns());
            RaisePropertyChanged(() => HideableColumns);

            // If the settings have no Reference Key entry, the width defaults to 100.
            ReferenceKeyColumnWidth = _settingsProvider.SongColumnSettings.FirstOrDefault(s => s.Name == "Reference Key")?.Width ?? 100;
            RaisePropertyChanged(() => IsReferenceKeyColumnEnabled);
        }

        public void RefreshColumnHeaderText()
        {
            ReferenceKeyFormatColumnHeaderText = _settingsProvider.ReferenceKeySummaryFormat.ToNotationString();
        }

        /// <summary>
        /// Called via user actions and in this class. Used to set the columns widths and visibility.
        /// </summary>
        private void ShowHideColumn(SongColumn songColumn)
        {
            Action<double> columnWidthSetter;
            // Both lookups must contain the column's Name exactly as stored in the settings. A
            // name missing from either lookup is traced and the column is left unchanged.
            bool hasColumnWidthSetter = _columnWidthSetterLookup.TryGetValue(songColumn.Name, out columnWidthSetter);
            Action<bool> columnEnabledSetter;
            bool hasColumnEnabledSetter = _isColumnEnabledSetterLookup.TryGetValue(songColumn.Name, out columnEnabledSetter);

            if (!hasColumnWidthSetter || !hasColumnEnabledSetter)
            {
                Tracing.TraceHandledError($"WidthSetter or IsEnabledSetter not setup for column name \"{songColumn.Name}\"");
                return;
            }

            // A hidden column is set to width 0 as well as disabled, so the grid gives it no
            // space.
            if (songColumn.IsVisible)
            {
                columnWidthSetter(songColumn.Width);
                columnEnabledSetter(true);
            }
            else
            {
                columnWidthSetter(0);
                columnEnabledSetter(false);
            }
        }

        public bool IsTitleColumnEnabled
        {
            get { return _isTitleColumnEnabled; }
            set
            {
                _isTitleColumnEnabled = value;
                RaisePropertyChanged(() => IsTitleColumnEnabled);
            }
        }

        public bool IsArtistColumnEnabled
        {
            get { return _isArtistColumnEnabled; }
            set
            {
                _isArtistColumnEnabled = value;
                RaisePropertyChanged(() => IsArtistColumnEnabled);
            }
        }

        public bool IsArtworkColumnEnabled
        {
            get { return _isIsArtworkColumnEnabled; }
            set
            {
                _isIsArtworkColumnEnabled = value;
                RaisePropertyChanged(() => IsArtworkColumnEnabled);
            }
        }

        public bool IsFileNameColumnEnabled
        {
            get { return _isFileNameColumnEnabled; }
            set
            {
                _isFileNameColumnEnabled = value;
                RaisePropertyChanged(() => IsFileNameColumnEnabled);
            }
        }

        public bool IsDateAddedColumnEnabled
        {
            get { return _isDateAddedColumnEnabled; }
            set
            {
                _isDateAddedColumnEnabled = value;
                RaisePropertyChanged(() => IsDateAddedColumnEnabled);
            }
        }

        public bool IsGenreColumnEnabled
        {
            get { return _isGenreColumnEnabled; }
            set
            {
                _isGenreColumnEnabled = value;
                RaisePropertyChanged(() => IsGenreColumnEnabled);
            }
        }

        public bool IsAlbumColumnEnabled
        {
            get { return _isAlbumColumnEnabled; }
            set
            {
                _isAlbumColumnEnabled = value;
                RaisePropertyChanged(() => IsAlbumColumnEnabled);
            }
        }

        public bool IsGroupingColumnEnabled
        {
            get { return _isGroupingColumnEnabled; }
            set
            {
                _isGroupingColumnEnabled = value;
                RaisePropertyChanged(() => IsGroupingColumnEnabled);
            }
        }

        public bool IsYearColumnEnabled
        {
            get { return _isYearColumnEnabled; }
            set
            {
                _isYearColumnEnabled = value;
                RaisePropertyChanged(() => IsYearColumnEnabled);
            }
        }

        public bool IsStatusColumnEnabled
        {
            get { return _isStatusColumnEnabled; }
            set
            {
                _isStatusColumnEnabled = value;
                RaisePropertyChanged(() => IsStatusColumnEnabled);
            }
        }

        public bool IsKeyColumnEnabled
        {
            get { return _isCamelotKeyColumnEnabled; }
            set
            {
                _isCamelotKeyColumnEnabled = value;
                RaisePropertyChanged(() => IsKeyColumnEnabled);
            }
        }

        /// <summary>
        /// The reference key column exists only with Numeric key notation and a reference format
        /// other than None. That is why its enabled setter in the lookup does nothing.
        /// </summary>
        public bool IsReferenceKeyColumnEnabled => _settingsProvider.KeySummaryFormat == KeyFormat.Numeric && _settingsProvider.ReferenceKeySummaryFormat != ReferenceKeyFormat.None;

        public bool IsEnergyColumnEnabled
        {
            get { return _isEnergyColumnEnabled; }
            set
            {
                _isEnergyColumnEnabled = value;
                RaisePropertyChanged(() => IsEnergyColumnEnabled);
            }
        }

        public bool IsCuePointsColumnEnabled
        {
            get { return _isCuePointsColumnEnabled; }
            set
            {
                _isCuePointsColumnEnabled = value;
                RaisePropertyChanged(() => IsCuePointsColumnEnabled);
            }
        }

        public bool IsVolumeColumnEnabled
        {
            get { return _isVolumeColumnEnabled; }
            set
            {
                _isVolumeColumnEnabled = value;
                RaisePropertyChanged(() => IsVolumeColumnEnabled);
            }
        }

        public bool IsTempoColumnEnabled
        {
            get { return _isTempoColumnEnabled; }
            set
            {
                _isTempoColumnEnabled = value;
                RaisePropertyChanged(() => IsTempoColumnEnabled);
            }
        }

        public bool IsClippedPeaksColumnEnabled
        {
            get { return _isClippedPeaksEnabled; }
            set
            {
                _isClippedPeaksEnabled = value;
                RaisePropertyChanged(() => IsClippedPeaksColumnEnabled);
            }
        }

        public string ReferenceKeyFormatColumnHeaderText
        {
            get { return _referenceKeyFormatColumnHeaderText; }
            set
            {
                _referenceKeyFormatColumnHeaderText = value;
                RaisePropertyChanged(nameof(ReferenceKeyFormatColumnHeaderText));
            }
        }

        private void HandleShowSongEditor()
        {
            if (SelectedFile?.Song != null)
            {
                var searchResultsIds = new List<Guid>();
                if (QueuedFilesService.QueuedFiles != null && QueuedFilesService.QueuedFiles.Count > 0)
                {
                    // The editor receives the IDs of every listed row that has a song, so it can
                    // step through the current results.
                    searchResultsIds = QueuedFilesService.QueuedFiles.Where(s => s.Song != null).Select(s => s.Song.ID).ToList();
                }
                _messenger.Publish(new ShowEditSongDetailsMessage { SongId = SelectedFile.Song.ID, SearchResultsSongIds = searchResultsIds});
            }
        }
        private void HandleShowPiano()
        {
            // The piano follows the song in the player, as Up and Down in it do, so the selected
            // song is played first; the window is modeless and the results stay usable.
            HandleDisplaySelectedSong();
            _dialogService.ShowWindowForViewModel(_pianoFactory(SelectedFile?.Song?.ID));
        }

        private void HandleRemoveKeysFromFileName()
        {
            if (SongSelection.Count == 0)
            {
                return;
            }

            var confirm = _dialogService.ShowConfirm("Files will be renamed to remove the info added by IxleLia.\nAre you sure you want to continue?");
            // A dialog closed without an answer gives null, which counts as No.
            if (confirm == null || confirm == false)
            {
                return;
            }

            var msg = new RemoveMetadataAdditionsFromSongsRequest
            {
                SongIds = SongSelection.Where(s => s?.Song != null).Select(s => s.Song.ID).ToList(),
                Options = MetadataAdditionsRemovalOptions.FromFileName
            };

            _messenger.Publish(msg);
        }
        private void HandleRemoveKeysFromTags()
        {
            if (SongSelection.Count == 0)
            {
                return;
            }

            var confirm = _dialogService.ShowConfirm("Tags in Files will be updated to remove the info added by IxleLia.\nAre you sure you want to continue?");
            if (confirm == null || confirm == false)
            {
                return;
            }

            var msg = new RemoveMetadataAdditionsFromSongsRequest
            {
                SongIds = SongSelection.Where(s => s?.Song != null).Select(s => s.Song.ID).ToList(),
                Options = MetadataAdditionsRemovalOptions.FromTags
            };

            _messenger.Publish(msg);
        }

        public bool AudioQualityWarningsEnabled => _settingsProvider.CheckAudioQuality;

        public bool ShowAudioQualityWarning => AudioQualityWarningsEnabled && (ClippedPeaksTotal > 0 || SongsTooLoudCount > 0 || SongsTooQuietCount > 0);

        public ItemSelection<QueuedFile> SongSelection { get; private set; }
        public IEnumerable<string> SongsWithAudioIssuesFilePaths => QueuedFilesService.QueuedFiles.Where(q => q.Song != null && q.Song.SuggestAudioCleanup).Select(q => q.FullPath);

        private void PlaySong(Song song, DisplaySongReason reason, string filePath = null)
        {
            _messenger.Publish(new DisplaySongInAudioPlayerMessage()
            {
                SongID = song != null ? song.ID : default(Guid),
                FilePath = filePath,
                Reason = reason
            });
        }

        private void HandleDisplaySelectedSong()
        {
            if (SelectedFile != null)
            {
                PlaySong(SelectedFile.Song, DisplaySongReason.DirectSelection, SelectedFile.FullPath);
            }
        }

        /// <summary>
        /// Analyses currently selected files and adds them to the queue.
        /// </summary>
        private void HandleAnalyzeSelectedSongs()
        {
            // Analysis needs the queue, a collection or the entire library to be selected, as well
            // as a non-empty selection. Otherwise it throws.
            if (!_isAnalysisSelected && !_currentCollectionId.HasValue && !_isEntireLibrarySelected || SongSelection == null || !SongSelection.Any())
            {
                //debug asserts
                System.Diagnostics.Debug.Assert(_isAnalysisSelected || _currentCollectionId.HasValue || _isEntireLibrarySelected);
                System.Diagnostics.Debug.Assert(SongSelection != null);
                System.Diagnostics.Debug.Assert(SongSelection.Any());
                // Guard against no collection or song being selected.
                throw new InvalidOperationException("The selected collection and song must be set.");
            }

            var selected = GetSelectdSongs();

            // Rows already analysed are sent for reanalysis. The others are added to the queue.
            // Both queries are enumerated more than once.
            var alreadyAnalyzed = selected.Where(f => f.IsAnalyzed);
            if (alreadyAnalyzed.Any())
            {
                _messenger.Publish(new ReanalyseSongsMessage { Files = alreadyAnalyzed.ToList() });
            }

            var toAnalyze = selected.Where(f => !f.IsAnalyzed).Select(f => f.FullPath);
            if (toAnalyze.Any())
            {
                AnalyzeFiles(toAnalyze);
            }

            // The queue is resumed in every case, so adding work here restarts a paused analysis.
            _analysisQueueService.Resume();
        }

        private IEnumerable<QueuedFile> GetSelectdSongs()
        {
            if (SongSelection != null && SongSelection.Any())
            {
                return SongSelection;
            }
            return QueuedFilesService.QueuedFiles;
        }

        /// <summary>
        /// Permanently delete the current song selection, whether it is standard playlist or
        /// the analysis queue.
        /// </summary>
        private void HandleDeleteSelectedSong()
        {
            if (SongSelection.Count == 0 || !IsDeleteAllowed || SelectedFile == null)
            {
                return;
            }

            var confirmation = BuildConfirmDialogForDeletingSelection();
            var result = _dialogService.ShowDialog(confirmation);

            if (result == true)
            {
                DeleteSelectedSong();
            }
        }

        private void DeleteSelectedSong()
        {
            // The rows to delete are copied first, so later changes to the selection do not affect
            // what is removed.
            var songsToDelete = SongSelection.ToList();
            // Any pending analysis of these rows is cancelled first. In the analysis-queue view
            // this is the whole removal.
            _analysisQueueService.CancelAnalysis(SongSelection.ToList());
            if (_isAnalysisSelected)
            {
                return;
            }

            // In the entire library, or in any collection that is not Regular, songs are removed
            // from the library itself. In a Regular playlist only the membership is removed, on
            // the database update scheduler.
            if (_isEntireLibrarySelected || _currentCollectionType != CollectionType.Regular)
            {
                // Rows without a song are passed as Guid.Empty.
                var songsIds = songsToDelete.Select(s => s.Song != null ? s.Song.ID : Guid.Empty);
                var task = _collectionManager.RemoveSongsFromLibrary(songsIds, SelectedLibrary);

                _dialogService.ShowOperationProgress(task.ToOperationProgressSource("Deleting Songs"));
            }
            else if (_currentCollectionId != null)
            {
                var collection = _currentCollectionId.Value;
                var task = Task.Factory.StartNew(() =>
                {
                    _collectionManager.RemoveFromCollection(songsToDelete, collection);
                }, System.Threading.CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate);


                _dialogService.ShowOperationProgress(task.ToOperationProgressSource("Deleting Songs"));
            }
        }

        /// <summary>
        /// Reanalyze the current selected song(s).
        /// </summary>
        private void HandleReanalyseSelectedSongs()
        {
            if (SongSelection.Count == 0)
            {
                return;
            }

            var msg = new ReanalyseSongsMessage
            {
                Files = SongSelection.ToList()
            };
            _messenger.Publish(msg);
        }

        /// <summary>
        /// Retags the current selected song(s) with the currently analyzed values.
        /// </summary>
        private void HandleRetagSelectedSongs()
        {
            if (SongSelection.Count == 0)
            {
                return;
            }

            // retagging is simply reanalysing with the TagOnly flag set to true.
            var msg = new ReanalyseSongsMessage
            {
                Files = SongSelection.ToList(),
                TagOnly = true
            };

            _messenger.Publish(msg);
        }

        /// <summary>
        /// Exports the current selected song(s) with the currently analyzed values.
        /// </summary>
        private void HandleExportSelectedSongs()
        {
            if (SongSelection.Count == 0)
            {
                return;
            }

            // While Traktor is open and Traktor export is enabled, the dialog repeats until
            // Traktor is closed or the user cancels. A true result calls this method again, which
            // checks once more.
            if (_settingsProvider.ExportToTraktor && TraktorLibraryService.IsTraktorOpen())
            {
                bool? result = _dialogService.ShowTraktorOpenDialog("Cancel");

                if (result != null && (bool)result)
                {
                    HandleExportSelectedSongs();
                }

                return;
            }

            // Export goes through the retag path with TagOnly set.
            var msg = new ReanalyseSongsMessage
            {
                Files = SongSelection.ToList(),
                TagOnly = true
            };

            _messenger.Publish(msg);
        }


        /// <summary>
        /// Remove exported cue points from the current selected song(s) in external applications library.
        /// </summary>
        private void HandleRemoveExportedCuePoints()
        {
            if (SongSelection.Count == 0)
            {
                return;
            }

            if (_settingsProvider.ExportToTraktor && TraktorLibraryService.IsTraktorOpen())
            {
                bool? result = _dialogService.ShowTraktorOpenDialog("Cancel");

                if (result != null && (bool)result)
                {
                    HandleRemoveExportedCuePoints();
                }

                return;
            }

            var msg = new RemoveExportedCuePointsMessage
            {
                Files = SongSelection.ToList()
            };

            _messenger.Publish(msg);
        }

        /// <summary>
        /// Creates a confirmation dialog that is appropriate for the current context and selection.
        /// </summary>
        private ConfirmDialog BuildConfirmDialogForDeletingSelection()
        {
            string subText;
            ConfirmDialog confirmation;
            // The wording depends on the view: the analysis queue, a library, or a playlist. The
            // name of a single song falls back to the file name when there is no song yet.
            bool isSingleSong = SongSelection.Count == 1;

            if (_isAnalysisSelected)
            {
                subText = isSingleSong ?
                            $"Are you sure you want to remove '{(SelectedFile.Song != null ? SelectedFile.Song.SongName : SelectedFile.FileName)}' from the analysis queue?" :
                            $"Are you sure you want to remove these " + SongSelection.Count + " songs from your analysis queue?" +
                            "\n\n";
            }
            else if (_isEntireLibrarySelected || _currentCollectionType != CollectionType.Regular)
            {
                subText = isSingleSong ?
                            $"Are you sure you want to remove '{(SelectedFile.Song != null ? SelectedFile.Song.SongName : SelectedFile.FileName)}' from this Library?" :
                            $"Are you sure you want to remove these {SongSelection.Count} songs from this Library?";
            }
            else
            {
                subText = isSingleSong ?
                            $"Are you sure you want to remove '{(SelectedFile.Song != null ? SelectedFile.Song.SongName : SelectedFile.FileName)}' from this playlist?" :
                            $"Are you sure you want to remove these {SongSelection.Count} songs from this playlist?";
            }

            string heading = "Remove Song" + (isSingleSong ? "" : "s");
            confirmation = new ConfirmDialog
            {
                Prompt = heading,
                SubText = subText,
                Buttons = MessageBoxButton.YesNo,
                AcceptButtonText = heading,
                CancelButtonText = "Cancel",
                MaterialsIconKind = PackIconMaterialKind.Delete
            };

            return confirmation;
        }

        private void HandleShowSongInExplorer(object songObject)
        {
            var queuedFile = songObject as QueuedFile;
            if (queuedFile != null)
            {
                ShellHelpers.ShowFileInFolder(queuedFile.Song != null ? queuedFile.Song.File : queuedFile.FullPath);
            }
        }

        private void HandleCopyArtistAndTitle(object songObject)
        {
            var queuedFile = songObject as QueuedFile;
            if (queuedFile == null) return;

            // note: it would be a regression if we didn't copy the file name when we don't have a song yet
            var artistName = string.IsNullOrEmpty(queuedFile.Song?.ArtistName) ? _fileNameParser.SongPropertiesFromFileName(queuedFile.FileName).ArtistName : queuedFile.Song.ArtistName;
            var songName = string.IsNullOrEmpty(queuedFile.Song?.SongName) ? _fileNameParser.SongPropertiesFromFileName(queuedFile.FileName).SongName : queuedFile.Song.SongName;
            System.Windows.Clipboard.SetText(artistName + "\t" + songName);
        }

        private void HandleTestCuePointDetection(object songObject)
        {
            if (!SongSelection.Any()) { return; }

            var files = SongSelection.ToList();
            var filepaths = files.Select(s => s.FullPath).ToList();
            _cuePointDevService.CalculateCuePointPerformance(filepaths);
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            _messenger.Publish(new AnPageViewed { PageName = "Analyze and Browse" });

            // The message subscriptions are created only on the first load. Creating them again on
            // later loads would run every handler once per load.
            if (_isFirstTimeViewLoaded)
            {
                _localMessenger.Messages<SelectedCollectionChangedMessage>()
                    .ObserveOnDispatcher()
                    .Subscribe(HandleSelectedCollectionChanged);

                _messenger.Messages<LibrarySynchronizingMessage>()
                    .ObserveOnDispatcher()
                    .Subscribe(HandleLibrarySynchronizing);

                _messenger.Messages<LibrarySynchronizedMessage>()
                    .ObserveOnDispatcher()
                    .Subscribe(HandleLibrarySynchronized);

                _messenger.Messages<ErrorImportingThirdPartyLibraryMessage>()
                    .ObserveOnDispatcher()
                    .Subscribe(HandleErrorImportingThirdPartyLibrary);

                _localMessenger.Messages<SearchTextChangedMessage>()
                    .ObserveOnDispatcher()
                    .Subscribe(HandleSearchTextChanged);

                _messenger.Messages<SelectedKeyChangedMessage>()
                    .ObserveOnDispatcher()
                    .Subscribe(HandleSelectedKeyChanged);

                _messenger.Messages<CollectionChangedMessage>()
                    .ObserveOnDispatcher()
                    .Subscribe(_ => _refreshResultsThrottler.Run(() => RefreshResults(false)));

                _messenger.Messages<PlayNextSongRequest>()
                    .ObserveOnDispatcher().Subscribe(HandlePlayNextSongRequest);

                _messenger.Messages<PlayPreviousSongRequest>()
                        .ObserveOnDispatcher().Subscribe(HandlePlayPreviousSongRequest);

                _messenger.Messages<PlaySelectedSongRequest>()
                        .ObserveOnDispatcher().Subscribe(HandlePlaySelectedSongRequest);

                _messenger.Messages<LoadNextSongInPianoMessage>()
                    .ObserveOnDispatcher().Subscribe(HandleLoadNextSongInPiano);
 

                _messenger.Messages<TraktorOpenMessage>()
                    .ObserveOnDispatcher().Subscribe(HandleTraktorOpen);
 
                _messenger.Messages<LoadPreviousSongInPianoMessage>()
                    .ObserveOnDispatcher().Subscribe(HandleLoadPreviousSongInPiano);

                _messenger.Messages<ReadTagsErrorMessage>()
                   .ObserveOnDispatcher().Subscribe(HandleReadTagsErrorMessage);

                // Changes to the analysis queue and to collections go through the half-second
                // throttler, so a burst of changes causes one refresh.
                _analysisQueueService.Files.ObserveCollectionChanged()
                    .ObserveOnDispatcher()
                    .Subscribe(_ => _refreshResultsThrottler.Run(() => RefreshResults(false)));

                // The throttlers start only after every subscription exists.
                _actionThrottlerContainer.StartAll();

                // A membership that is already due soon is announced at once. Otherwise this waits
                // for the service to raise OnDueSoon.
                if (_subscriptionService.IsDueSoon)
                {
                    _messenger.Publish(new MembershipDueMessage(_subscriptionService.DaysUntilExpired.Value));
                }
                else
                {
                    _subscriptionService.OnDueSoon += SubscriptionService_OnDueSoon;
                }
            }

            // The selection message is published again, so other views pick up the current
            // selection after returning to this screen.
            OnSongSelectionChanged();

            MonitorColumnWidths();

            // Runs a refresh that was requested while the view was unloaded.
            if (_needRefresh)
            {
                RefreshResults(true);
            }
            App.CurrentView = KnownView.Browse;
            _messenger.Publish(new CurrentViewChangedMessage { CurrentView = App.CurrentView });

            _isFirstTimeViewLoaded = false;
        }

        private void SubscriptionService_OnDueSoon(object sender, int daysUntilExpired)
        {
            _messenger.Publish(new MembershipDueMessage(daysUntilExpired));
        }


        /// <summary>
        /// Handle the SelectedCollectionChanged message and update the select collection and refresh
        /// the results that are displayed in this view.
        /// </summary>
        private void HandleSelectedCollectionChanged(SelectedCollectionChangedMessage message)
        {
            // A change of library type causes a reload only when the entire library is selected.
            // Otherwise the collection ID or the analysis flag has to change.
            var newLibrary = message.IsEntireLibrarySelected && SelectedLibrary != message.LibraryType;
            if (_currentCollectionId != message.CollectionId ||
                _isAnalysisSelected != message.IsAnalysisSelected ||
                newLibrary)
            {
                // The selection and the rows are cleared before the new state is stored, so rows
                // from the previous collection are never merged into the new one.
                SongSelection.Clear();
                QueuedFilesService.QueuedFiles.Clear();

                _currentCollectionId = message.CollectionId;
                _isAnalysisSelected = message.IsAnalysisSelected;
                _currentEnergyLevels = message.EnergyLevels;
                _currentCollectionType = message.CollectionType;
                _isEntireLibrarySelected = message.IsEntireLibrarySelected;

                SelectedLibrary = message.LibraryType;
                IsSelectionSynchronizing = message.IsSelectionSynchronizing;
                IsSelectionErrored = message.IsSelectionErrored;
                ErrorMessage = message.ErrorMessage;
                IsCurrentCollectionEditable = message.IsSelectionEditable;
                RefreshSynchronizationProgressReporter(message.SynchronizationProgressReporter);

                RefreshResults(true);
            }
        }
        /// <summary>
        /// visit analysis queue
        /// </summary>
        public void SelectAnalysisQueue()
        {
            // The analysis queue is selected with no collection ID, so it is handled in the same
            // way as a collection change.
            var message = new SelectedCollectionChangedMessage
            {
                CollectionType = CollectionType.Regular,
                IsAnalysisSelected = true,
                IsSelectionEditable = true,
                LibraryType = LibraryTypes.IxleLia,
                IsSelectionSynchronizing = false,
                SynchronizationProgressReporter = null,
                IsSelectionErrored = false,
                ErrorMessage = null
            };
            HandleSelectedCollectionChanged(message);
            _messenger.Publish(new SwitchToAnalysisViewMessage());
        }


        /// <summary>
        /// Sets the current synchronization progress reporter by zeroing-out the current values and
        /// subscribing to progress updates from the specified progress reporter.
        /// </summary>
        private void RefreshSynchronizationProgressReporter(SteppedProgressReporter progressReporter)
        {
            _synchronizationProgressReporter = progressReporter;
            // A null reporter leaves the previous progress values displayed.
            if (progressReporter != null)
            {
                SetSynchronizationProgressReporterProperties(progressReporter.CurrentProgress);
                SynchronizationTotalSteps = progressReporter.TotalSteps;
                _synchronizationProgressReporter.ProgressChanged += (sender, e) =>
                {
                    SetSynchronizationProgressReporterProperties(e);
                };
            }
        }

        private void SetSynchronizationProgressReporterProperties(Progress progress)
        {
            SynchronizationStepNumber = progress.Step.Number;
            SynchronizationStepDescription = progress.Step.Description;
            SynchronizationOverallProgress = progress.OverallProgress;
            // Step progress is rounded to an int for binding.
            SynchronizationStepProgress = Convert.ToInt32(progress.Step.Progress);
        }

        private void HandleLibrarySynchronizing(LibrarySynchronizingMessage message)
        {
            // Synchronization messages for other libraries are ignored.
            if (_currentSelectedLibrary == message.LibraryType)
            {
                IsSelectionSynchronizing = true;
                RefreshSynchronizationProgressReporter(message.ProgressReporter);
                RefreshResults(false);
            }
        }
        private void HandleLibrarySynchronized(LibrarySynchronizedMessage message)
        {
            if (_currentSelectedLibrary == message.LibraryType)
            {
                IsSelectionSynchronizing = false;
                RefreshResults(false);
            }
        }
        public void HandleErrorImportingThirdPartyLibrary(ErrorImportingThirdPartyLibraryMessage message)
        {
            if (_currentSelectedLibrary == message.LibraryType)
            {
                QueuedFilesService.QueuedFiles.Clear();
                IsSelectionErrored = true;
                ErrorMessage = message.ErrorMessage;
            }
        }

        private void HandleTraktorOpen(TraktorOpenMessage msg)
        {
            // This does nothing if analysis is already paused. Otherwise analysis is paused while
            // the dialog is open, and it resumes only if the dialog returns true.
            if (!_analysisQueueService.IsPaused)
            {
                _analysisQueueService.Pause();
                bool? result = _dialogService.ShowTraktorOpenDialog("Pause analysis");
                
                // if the user chooses to ignore, resume analysis
                if (result != null && (bool)result)
                {
                    _analysisQueueService.Resume();
                }
            }
        }

        /// <summary>
        /// Called when the song selection changes. Use this event to add selected items to the song in the left window.
        /// </summary>
        private void OnSongSelectionChanged()
        {
            // At most the first 20 selected rows are taken, and only those with a song are sent,
            // so fewer than 20 paths may be published.
            _messenger.Publish(new TopSelectedSongsChangedMessage(SongSelection.Take(20).Where(s => s.Song != null).Select(s => s.Song.File).ToList()));

            RaisePropertyChanged(() => IsEditAllowed);
            RaisePropertyChanged(() => AnySelectedSongsUnAnalyzed);
            RaisePropertyChanged(() => AllSelectedSongsAnalyzed);
            RaisePropertyChanged(() => IsAvailbleForEditOrReAnalyze);
        }

        /// <summary>
        /// Trigger a refresh of the results that are displayed in the view.
        /// </summary>
        private void RefreshResults(bool changedFilters)
        {
            // The flags collect requests until RefreshResultsInternal runs. Several calls in quick
            // succession therefore produce one query, and a filter change is not forgotten when a
            // plain refresh runs in between.
            _needRefresh = true;
            if (changedFilters)
            {
                _changedFilters = true;
            }

            if (changedFilters)
            {
                ViewChanged = true;
            }

            // While the view is not loaded the request is only remembered. OnViewLoaded runs it
            // when _needRefresh is set.
            if (!IsViewLoaded)
            {
                return;
            }
            // The refresh runs at Background priority, so pending input and rendering on the
            // dispatcher are handled first.
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(RefreshResultsInternal), DispatcherPriority.Background);
        }
        /// <summary>
        /// Executes a refresh of the results that are displayed in the view.
        /// </summary>
        private void RefreshResultsInternal()
        {
            if (!_needRefresh || !IsViewLoaded)
            {
                return;
            }
            // A filter change makes the running query's results stale, so that query is cancelled.
            // A plain refresh lets the running query finish instead.
            if (_changedFilters)
            {
                _currentQuery?.Cancel();
            }
            // While an earlier query is still running, the refresh is retried after 1000 ms on the
            // UI context. The flags stay set until a run actually starts a query.
            if (_currentQuery?.HasCompleted == false)
            {
                Task.Delay(1000).ContinueWith(t => RefreshResultsInternal(), TaskScheduler.FromCurrentSynchronizationContext());
                return;
            }

            var detachedresults = true;
            _needRefresh = false;
            _changedFilters = false;
            // The dispatcher is captured here on the UI thread because query.Completed can fire on
            // another thread. Results are marshalled back through it.
            var mainDispatcher = Dispatcher.CurrentDispatcher;
            try
            {
                RaisePropertyChanged(() => ShowLoadingResults);
                _currentQuery = null;
                // The analysis-queue view never queries the database. It shows only queue items,
                // through HandleNewResultsAvailable(null).
                if (detachedresults && !_isAnalysisSelected)
                {
                    // While a third-party library is synchronizing or has failed, the list is
                    // emptied instead of queried. HandleLibrarySynchronized triggers the refresh
                    // afterwards.
                    if (IsSelectionSynchronizing || IsSelectionErrored)
                    {
                        QueuedFilesService.QueuedFiles.Clear();
                        return;
                    }
                    IsLoadingResults = true;
                    RaisePropertyChanged(() => ShowLoadingResults);
                    var modifiers = GetSearchModifiers();
                    // The position of each expression sets the column index in the rows the query
                    // returns. The projection below reads p[0] to p[21] in exactly this order, so
                    // both lists must change together.
                    var decendants = new Expression<Func<Song, object>>[]
                    {
                        s => s.ID,
                        s => s.ArtistName,
                        s => s.Album,
                        s => s.ClippedPeaksCount,
                        s => s.DateAdded,
                        s => s.File,
                        s => s.EnergySegmentsCount,
                        s => s.Genre,
                        s => s.Grouping,
                        s => s.IsAnalyzed,
                        s => s.LastAnalyzedUtc,
                        s => s.MainKey,
                        s => s.MainKeyConfidence,
                        s => s.OverallEnergy,
                        s => s.OverallVolume,

                        s => s.SecondKey,
                        s => s.SecondKeyConfidence,
                        s => s.SongName,

                        s => s.StandardPitch,
                        s => s.Tempo,
                        s => s.Year,
                        s => s.Comment
                    };
                    var query = _backgroundQueryManager.BeginQuery(modifiers, decendants);

                    query.Completed.Subscribe(_ =>
                    {
                        // Cancellation is checked both off the UI thread and again on the
                        // dispatcher, because a filter change can cancel the query between the two
                        // points.
                        if (!query.IsCancellationRequested)
                        {
                            var songs = query.Results.Select(p =>
                                                                new Song
                                                                {
                                                                    ID = (Guid)p[0],
                                                                    ArtistName = (string)p[1],
                                                                    Album = (string)p[2],
                                                                    ClippedPeaksCount = (int)p[3],
                                                                    DateAdded = (DateTime)p[4],
                                                                    File = (string)p[5],
                                                                    EnergySegmentsCount = (int)p[6],
                                                                    Genre = (string)p[7],
                                                                    Grouping = (string)p[8],
                                                                    IsAnalyzed = (bool)p[9],
                                                                    LastAnalyzedUtc = (DateTime)p[10],
                                                                    MainKey = (CamelotKey)p[11],
                                                                    MainKeyConfidence = (double)p[12],
                                                                    OverallEnergy = (int?)p[13],
                                                                    OverallVolume = (double)p[14],
                                                                    SecondKey = (CamelotKey)p[15],
                                                                    SecondKeyConfidence = (double)p[16],
                                                                    SongName = (string)p[17],
                                                                    StandardPitch = (double)p[18],
                                                                    Tempo = (double?)p[19],
                                                                    Year = (int?)p[20],
                                                                    Comment = (string)p[21]
                                                                }).ToList();
                            mainDispatcher.BeginInvoke((Action)(() =>
                            {
                                if (!query.IsCancellationRequested)
                                {
                                    // Clearing ViewChanged means the loading indicator appears
                                    // only for a load caused by a filter or collection change, and
                                    // not for background refreshes.
                                    ViewChanged = false;
                                    HandleNewResultsAvailable(songs);
                                }
                            }));
                        }
                    });

                    _currentQuery = query;
                }
                else
                {
                    HandleNewResultsAvailable(null);
                }
            }
            catch (Exception ex)
            {
                Tracing.TraceHandledError("Could not refresh results", ex);
            }
        }
        /// <summary>
        /// The modifiers are produced lazily, and the query applies them all, so their conditions
        /// are combined with AND. The key and the collection ID are copied into locals, so the
        /// query keeps the values current when the modifiers were produced.
        /// </summary>
        private IEnumerable<Action<IQueryOver<Song, Song>>> GetSearchModifiers()
        {
            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                // Spaces and hyphens both split terms, and each term must match the title or the
                // artist. For example, "daft - punk" gives the terms "daft" and "punk", and both
                // must be found.
                var searchTerms = _searchText.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
                yield return q => searchTerms.Aggregate(q, SongMatchesSearch);
            }
            if (_selectedKey != null && _selectedKey != CamelotKey.None)
            {
                var key = _selectedKey;
                yield return q => q.Where(s => s.MainKey == key || s.SecondKey == key);
            }
            if (!_isEntireLibrarySelected)
            {
                if (_currentCollectionType == CollectionType.RecentlyAdded)
                {
                    // Recently Added means added within the last 24 hours of local time, measured
                    // when the query is built.
                    yield return q => q.Where(x => x.DateAdded >= DateTime.Now.AddHours(-CollectionManager.TimeInHoursThatSongConsideredIsRecentlyAdded));
                }
                else if (_currentCollectionType == CollectionType.EnergyRange)
                {
                    // Energy range uses the lowest and highest entries of the selected levels,
                    // inclusive, so a list of 3, 5 and 7 matches every energy from 3 to 7.
                    yield return q => q.Where(x => x.OverallEnergy >= _currentEnergyLevels.Min() && x.OverallEnergy <= _currentEnergyLevels.Max());
                }
                else if (_currentCollectionId != null)
                {
                    var collectionId = _currentCollectionId.Value;
                    // A playlist filter joins on collection memberships, so only songs belonging
                    // to that collection are returned.
                    yield return q => q
                    .JoinQueryOver<SongCollectionMembership>(s => s.CollectionMemberships)
                    .Where(c => c.Collection.Id == collectionId);
                }
            }
        }
        private IQueryOver<Song, Song> SongMatchesSearch(IQueryOver<Song, Song> current, string term)
        {
            // Each term narrows the query with AND. Within a term, a match anywhere in the song
            // name or the artist name is enough.
            return current.And(Restrictions.On<Song>(s => s.SongName).IsLike(term, MatchMode.Anywhere)
                             || Restrictions.On<Song>(s => s.ArtistName).IsLike(term, MatchMode.Anywhere));
        }
        private void HandleSearchTextChanged(SearchTextChangedMessage message)
        {
            _searchText = message.SearchText;
            RefreshResults(true);
        }
        private void HandleSelectedKeyChanged(SelectedKeyChangedMessage message)
        {
            _selectedKey = message.Key;
            RefreshResults(true);
        }
        /// <summary>
        /// Handle the event when the results available have changed and update the view.
        /// </summary>
        /// <param name="results">The results of the search criteria.</param>
        private void HandleNewResultsAvailable(IList<Song> results)
        {
            // A null result set, used for the analysis-queue view, is treated as no database
            // songs, so only queue items are shown.
            if (results == null)
                results = new List<Song>();

            var queue = new List<QueuedFile>();

            // reduce database lookups later on by removing any duplicate song records
            results = results.Distinct().ToList();

            if (_analysisQueueService.Files != null && _analysisQueueService.Files.Count > 0)
            {
                // faster filtering, caching stuff
                var passesFilter = new Dictionary<string, int>();
                var passesFilterById = new Dictionary<Guid, int>();
                int i = 0;
                foreach (var song in results)
                {
                    passesFilter[song.File] = i;
                    passesFilterById[song.ID] = i;
                    i++;
                }
                var searchTerms = new List<string>();
                if (!string.IsNullOrWhiteSpace(_searchText))
                {
                    // Queue items are filtered on their file name, and a single matching term is
                    // enough. The database query instead requires every term to appear in the
                    // title or the artist.
                    searchTerms = _searchText.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                // end faster filtering, caching stuff

                foreach (var file in _analysisQueueService.Files)
                {
                    // filter the analysis queue files, removing those that don't match the currently selected key or search filter
                    if (_selectedKey != null && _selectedKey != CamelotKey.None)
                    {
                        var key = _selectedKey;
                        // While a key filter is active, a queue item with no song yet is hidden
                        // because it has no key to compare.
                        if (file.Song == null || file.Song != null && file.Song.MainKey != key && file.Song.SecondKey != key)
                        {
                            continue;
                        }
                    }
                    // When there are no search terms, every queue item passes the text filter.
                    if (!searchTerms.Any() || searchTerms.Any((st) => { return (file.FileName.IndexOf(st, StringComparison.OrdinalIgnoreCase) != -1); }))
                    {
                        int index = -1;
                        // Queue items with a song are paired with a database result by song ID.
                        // Items without a song are paired by comparing their OriginalPath with the
                        // result's File.
                        if (file.Song != null)
                        {
                            if (!passesFilterById.TryGetValue(file.Song.ID, out index))
                            {
                                index = -1;
                            }
                        }
                        else if (!passesFilter.TryGetValue(file.OriginalPath, out index))
                        {
                            index = -1;
                        }
                        // Unmatched queue items are shown only in the analysis-queue view, where
                        // items not yet saved to the database must still appear.
                        if (index == -1 && _isAnalysisSelected)
                        {
                            AddQueuedFileIfPendingSave(queue, file);
                        }
                        if (index >= 0)
                        {
                            // The paired result slot is set to null so ReplaceQueuedFiles does not
                            // add the same song a second time as a separate row. The queue item
                            // takes the song's place, and its song data is refreshed when it
                            // differs from the stored result.
                            var tempSong = results[index];
                            results[index] = null;
                            queue.Add(file);

                            if (tempSong != null && !tempSong.DataEquals(file.Song))
                            {
                                file.RecordSong(tempSong);
                            }
                        }
                    }
                }
            }

            ReplaceQueuedFiles(queue, results);

            // Read-tag errors are applied after the list is replaced, so they land on the row
            // objects that are actually shown.
            SetEditTagErrorMessages(QueuedFilesService.QueuedFiles);

            ((App)Application.Current).TotalSongsCount = QueuedFilesService.QueuedFiles.Count;
            IsLoadingResults = false;
            _areResultsInitiallyLoaded = true;

            RaisePropertyChanged(() => AnalyzedFilesCount);
            RaisePropertyChanged(() => ClippedPeaksTotal);
            RaisePropertyChanged(() => SongsTooQuietCount);
            RaisePropertyChanged(() => SongsTooLoudCount);
            RaisePropertyChanged(() => ShowAudioQualityWarning);
            RaisePropertyChanged(() => SearchResultsEmpty);
            RaisePropertyChanged(() => IsFiltering);

            // Other views are told about audio issues only after the counts have been recomputed
            // from the new list.
            _messenger.Publish(new AudioQualityWarningChangedMessage(SongsWithAudioIssuesFilePaths, ClippedPeaksTotal, SongsTooLoudCount, SongsTooQuietCount));
        }

        /// <summary>
        /// Replaces the contents of the song/queue list with new items, while preserving which items are currently selected,
        /// and without changing any selections.
        /// </summary>
        /// <param name="files"></param>
        /// <param name="songs"></param>
        private void ReplaceQueuedFiles(List<QueuedFile> files, IList<Song> songs)
        {
            // Thresholds that decide between patching the list in place and rebuilding it in one
            // pass. The rebuild path is taken when more than 32 rows are added, more than 128 rows
            // are replaced, more than 16 rows are removed, or more than 32 rows get new song data.
            // Raising them means more individual collection-changed notifications reach the grid;
            // lowering them means more full resets.
            const int newFilesBulkUpdateThreshold = 32;
            const int totalMaxUpdateThreshold = 16;
            const int changedFilesThreshold = 128;
            const int songsInfoChangedThreshold = 32;

            const bool shouldKeepIndivudalUpdates = true;


            // Selection bookkeeping. selectedFilesDict starts with every selected row keyed by
            // OriginalPath. queueResults collects selected rows that are still present.
            // selectedFilesRetained collects selected rows whose object is being swapped for a new
            // one. selectedFilesDuplicates holds selected rows that share a path with an earlier
            // selected row, because the dictionary can keep only one per path.
            List<QueuedFile> queueResults = new List<QueuedFile>();
            Dictionary<string, QueuedFile> selectedFilesDict = new Dictionary<string, QueuedFile>();
            List<QueuedFile> selectedFilesRetained = new List<QueuedFile>();
            List<QueuedFile> selectedFilesDuplicates = new List<QueuedFile>();

            foreach (var file in SongSelection)
            {
                if (selectedFilesDict.ContainsKey(file.OriginalPath))
                {
                    selectedFilesDuplicates.Add(file);
                }
                else
                {
                    selectedFilesDict[(file.OriginalPath)] = file;
                }
            }
            // existing maps each OriginalPath in the current list to the index of its first
            // occurrence. existingSongs holds the indexes of any further rows with the same path,
            // in ascending order. When a match takes the first index, the next duplicate is moved
            // into existing, so a path listed twice can match twice. Whatever is left in both maps
            // after the two loops is a row to remove.
            var existing = new Dictionary<string, int>();
            var existingSongs = new Dictionary<string, List<int>>();
            var toBeAdded = new List<QueuedFile>();
            var nowMatching = new List<Tuple<int, QueuedFile>>();

            // create a lookup table for the current things in the View
            int changedSongInfoCount = 0;

            int currentIndex = -1;
            foreach (var old in QueuedFilesService.QueuedFiles)
            {
                currentIndex++;
                if (!existing.ContainsKey(old.OriginalPath))
                {
                    existing[old.OriginalPath] = currentIndex;
                }
                else
                {
                    if (!existingSongs.ContainsKey(old.OriginalPath))
                    {
                        existingSongs[old.OriginalPath] = new List<int> { currentIndex };
                    }
                    else
                    {
                        existingSongs[old.OriginalPath].Add(currentIndex);
                    }
                }
            }
            // Starts at the current row count and drops by one per matched row, so at the end it
            // is the number of rows to remove. For example, 10 current rows with 7 matched leaves
            // 3 to remove, which is under the removal threshold of 16.
            int newSongsCount = QueuedFilesService.QueuedFiles.Count;
            int totalChangeCount = files.Count + songs.Count;
            currentIndex = 0;

            foreach (var file in files)
            {
                // no longer show analysis processing differences.
                currentIndex++;
                if (!shouldKeepIndivudalUpdates && (newSongsCount - (totalChangeCount - currentIndex) > totalMaxUpdateThreshold))
                {
                    break;
                }


                // Items from the analysis queue come first, so they keep their place ahead of the
                // database songs in both the rebuild path and the incremental path.
                int existingIndex = -1;

                // see if it's already in the View
                if (!existing.TryGetValue(file.OriginalPath, out existingIndex))
                {
                    // item to be added
                    toBeAdded.Add(file);
                    if (shouldKeepIndivudalUpdates || toBeAdded.Count <= newFilesBulkUpdateThreshold)
                    {
                        continue;
                    }
                    break;
                }


                QueuedFile oldFile = QueuedFilesService.QueuedFiles[existingIndex];
                existing.Remove(file.OriginalPath);
                newSongsCount--;
                if (existingSongs.ContainsKey(file.OriginalPath))
                {
                    List<int> potentialMatches = existingSongs[file.OriginalPath];
                    existing[file.OriginalPath] = potentialMatches[0];
                    potentialMatches.RemoveAt(0);
                    if (potentialMatches.Count == 0)
                    {
                        existingSongs.Remove(file.OriginalPath);
                    }
                }

                var updated = false;
                QueuedFile outputFile = file;
                // The same object is already in the list, so it stays untouched and stays
                // selected.
                if (ReferenceEquals(file, oldFile))
                {
                    updated = false;
                    //no need to change it
                }
                else if (!file.IsFromDatabase || file.IsFromDatabase != oldFile.IsFromDatabase)
                {
                    updated = true;
                }
                else if (file.Status != oldFile.Status || file.FullPath != oldFile.FullPath)
                {
                    //new song, should be removed
                    updated = true;
                }

                else
                {
                    // The row matches, so the existing object is kept and only its song data is
                    // refreshed. This keeps bindings and the selection attached to the object the
                    // grid already shows.
                    outputFile = oldFile;
                    //id match
                    if (!ReferenceEquals(oldFile, file))
                    {
                        if (oldFile.Song == null || file.Song == null || !oldFile.Song.DataEquals(file.Song))
                        {
                            changedSongInfoCount++;
                            oldFile.RecordSong(file.Song);
                            if (!shouldKeepIndivudalUpdates && changedSongInfoCount > songsInfoChangedThreshold)
                            {
                                break;
                            }
                        }
                    }
                }
                if (updated)
                {
                    nowMatching.Add(new Tuple<int, QueuedFile>(existingIndex, file));
                    if (!shouldKeepIndivudalUpdates && nowMatching.Count > changedFilesThreshold)
                    {
                        break;
                    }
                }
                // A selected row that keeps its object needs no change to the selection, so it is
                // dropped from the dictionary. A selected row that is being replaced is noted, so
                // its new object can be selected after the swap.
                if (selectedFilesDict.ContainsKey(outputFile.OriginalPath))
                {
                    queueResults.Add(outputFile);
                    if (!updated)
                    {
                        selectedFilesDict.Remove(outputFile.OriginalPath);
                    }
                    if (updated)
                    {
                        selectedFilesRetained.Add(outputFile);
                    }
                }
            }

            foreach (var song in songs)
            {
                // Null entries are database results that HandleNewResultsAvailable already paired
                // with an analysis-queue item. They still advance currentIndex so the count stays
                // aligned with totalChangeCount.
                if (song == null)
                {
                    currentIndex++;
                    continue;
                }
                // no longer show analysis processing differences.
                if (!shouldKeepIndivudalUpdates && (newSongsCount - (totalChangeCount - currentIndex) > totalMaxUpdateThreshold))
                {
                    break;
                }

                int existingIndex = -1;

                // see if it's already in the View
                if (!existing.TryGetValue(song.File, out existingIndex))
                {
                    // item to be added
                    toBeAdded.Add(new QueuedFile(song, true));
                    if (shouldKeepIndivudalUpdates || toBeAdded.Count <= newFilesBulkUpdateThreshold)
                    {
                        continue;
                    }
                    break;
                }


                QueuedFile oldFile = QueuedFilesService.QueuedFiles[existingIndex];
                existing.Remove(song.File);
                newSongsCount--;
                if (existingSongs.ContainsKey(song.File))
                {
                    List<int> potentialMatches = existingSongs[song.File];
                    existing[song.File] = potentialMatches[0];
                    potentialMatches.RemoveAt(0);
                    if (potentialMatches.Count == 0)
                    {
                        existingSongs.Remove(song.File);
                    }
                }

                var updated = false;
                QueuedFile outputFile = null;
                // A Song is never the same reference as a QueuedFile, so in practice this case
                // decides nothing. Matching rows fall through to the checks below.
                if (ReferenceEquals(song, oldFile))
                {
                    updated = false;
                    //no need to change it
                }
                else if (!oldFile.IsFromDatabase)
                {
                    //item currently being analyzed, should never happen here
                    updated = true;
                }
                else if (QueuedFileStatus.Completed != oldFile.Status || song.File != oldFile.FullPath)
                {
                    //new song, should be removed
                    updated = true;
                }
                else
                {
                    outputFile = oldFile;
                    //id match
                    if (oldFile.Song == null || !oldFile.Song.DataEquals(song))
                    {
                        ++changedSongInfoCount;
                        oldFile.RecordSong(song);
                        if (!shouldKeepIndivudalUpdates && changedSongInfoCount > songsInfoChangedThreshold)
                        {
                            break;
                        }
                    }
                }
                if (updated)
                {
                    outputFile = new QueuedFile(song, true);
                    nowMatching.Add(new Tuple<int, QueuedFile>(existingIndex, outputFile));
                    if (!shouldKeepIndivudalUpdates && nowMatching.Count > changedFilesThreshold)
                    {
                        break;
                    }
                }
                if (outputFile != null && selectedFilesDict.ContainsKey(outputFile.OriginalPath))
                {
                    queueResults.Add(outputFile);
                    if (!updated)
                    {
                        selectedFilesDict.Remove(outputFile.OriginalPath);
                    }
                    if (updated)
                    {
                        selectedFilesRetained.Add(outputFile);
                    }
                }
                currentIndex++;
            }

            var songsToAddCount = toBeAdded.Count;
            var songsToChangeCount = nowMatching.Count;
            var songsToRemoveCount = newSongsCount;
            var songStatsUpdateCount = changedSongInfoCount;

            // The selection is restored only when at least one selected row survived and neither
            // the replaced set nor the set of dropped selected rows is larger than 200. This
            // bounds the cost of the ItemSelection updates.
            var keepSelection = selectedFilesRetained.Count <= 200 && (selectedFilesDict.Count + selectedFilesDuplicates.Count) <= 200 &&
                            queueResults.Count > 0 && shouldKeepIndivudalUpdates;
           

            if ((songsToAddCount > newFilesBulkUpdateThreshold
            || songsToChangeCount > changedFilesThreshold
            || songsToRemoveCount > totalMaxUpdateThreshold || songStatsUpdateCount > songsInfoChangedThreshold))
            {
                // too many changes: just replace the entire list with new items

                if (!keepSelection)
                {
                    SongSelection.Clear();
                }

                if (!shouldKeepIndivudalUpdates)
                {
                    QueuedFilesService.QueuedFiles.Clear();
                    QueuedFilesService.QueuedFiles.AddRange(files);
                    var dbSongs = new List<QueuedFile>();
                    foreach (Song song in songs)
                    {
                        if (song != null)
                        {
                            dbSongs.Add(new QueuedFile(song, true));
                        }
                    }
                    QueuedFilesService.QueuedFiles.AddRange(dbSongs);
                    return;
                }

                // The rebuild below swaps every item through Clear and AddRange, so the selection
                // is cleared first and re-applied afterwards from queueResults.
                SongSelection.Clear();

                {
                    // rebuild the results list based on the existing order of the original list              
                    var returnList = new List<QueuedFile>();
                    // Removal indexes and replacement indexes are both sorted ascending. That lets
                    // one forward pass over the old list consume them in step with the running
                    // index: skip rows being removed, substitute rows being replaced, and keep the
                    // rest in their original order.
                    var songsToRemove = new SortedSet<int>();
                    foreach (var keyValuePair in existing)
                    {
                        songsToRemove.Add(keyValuePair.Value);
                    }
                    foreach (var keyValuePair in existingSongs)
                    {
                        foreach (var songIndex in keyValuePair.Value)
                        {
                            songsToRemove.Add(songIndex);
                        }
                    }
                    var songsToUpdateMap = new SortedDictionary<int, QueuedFile>();
                    foreach (var keyValuePair in nowMatching)
                    {
                        songsToUpdateMap[keyValuePair.Item1] = keyValuePair.Item2;
                    }
                    {
                        int currentListIndex = -1;
                        var songIndexesEnumerator = songsToRemove.GetEnumerator();
                        {
                            var songsToUpdateMapEnumerator = songsToUpdateMap.GetEnumerator();
                            {
                                bool songIndexesExist = songIndexesEnumerator.MoveNext();
                                {
                                    var songsToChangeExists = songsToUpdateMapEnumerator.MoveNext();

                                    // go through the existing list, and only keep songs that aren't stale
                                    foreach (var s in QueuedFilesService.QueuedFiles)
                                    {
                                        currentListIndex++;

                                        // remove any songs that were deleted
                                        if (songIndexesExist && songIndexesEnumerator.Current == currentListIndex)
                                        {
                                            songIndexesExist = songIndexesEnumerator.MoveNext();
                                            continue;
                                        }
                                        if (songsToChangeExists)
                                        {
                                            if (songsToUpdateMapEnumerator.Current.Key == currentListIndex)
                                            {
                                                returnList.Add(songsToUpdateMapEnumerator.Current.Value);
                                                songsToChangeExists = songsToUpdateMapEnumerator.MoveNext();
                                                continue;
                                            }
                                        }
                                        returnList.Add(s);
                                    }

                                    // add new songs
                                    foreach (var file in toBeAdded)
                                    {
                                        returnList.Add(file);
                                    }

                                    // rebuild the old list without any removal of items            
                                    QueuedFilesService.QueuedFiles.Clear();
                                    QueuedFilesService.QueuedFiles.AddRange(returnList);

                                    // Selection is re-applied only up to 200 rows, the same bound
                                    // used for keepSelection.
                                    if (queueResults.Count <= 200)
                                        SongSelection.AddRange(queueResults);

                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // handle an incremental update (no reset)            
            if (!keepSelection)
            {
                SongSelection.Clear();
            }

            // Drop from the selection the rows that were not matched unchanged: rows that
            // vanished, rows being replaced, and duplicate-path rows. Their replacements are
            // re-added at the end.
            if (keepSelection)
            {
                List<QueuedFile> foundFiles = new List<QueuedFile>();
                foreach (KeyValuePair<string, QueuedFile> keyValuePair in selectedFilesDict)
                {
                    foundFiles.Add(keyValuePair.Value);
                }
                foreach (var file in selectedFilesDuplicates)
                {
                    foundFiles.Add(file);
                }
                SongSelection.RemoveRange(foundFiles);
            }


            // Additions are appended before replacements and removals. Because they land past
            // every old index, the indexes recorded in nowMatching and existing still point at the
            // right rows.
            foreach (var file in toBeAdded)
            {
                QueuedFilesService.QueuedFiles.Add(file);
            }

            // Replacement is done as a remove and insert at the same index, so the row keeps its
            // position.
            foreach (var item in nowMatching)
            {
                QueuedFilesService.QueuedFiles.RemoveAt(item.Item1);
                QueuedFilesService.QueuedFiles.Insert(item.Item1, item.Item2);
            }

            {
                var toRemoveList = new SortedSet<int>();
                foreach (KeyValuePair<string, int> kvp in existing)
                {
                    toRemoveList.Add(kvp.Value);
                }
                foreach (var song in existingSongs)
                {
                    foreach (var songIndex in song.Value)
                    {
                        toRemoveList.Add(songIndex);
                    }
                }

                // Rows are removed from the highest index down, so each removal leaves the lower
                // indexes still to be removed unchanged. For example, removing 2 and 5 deletes 5
                // first, and 2 still refers to the same row.
                foreach (var index in toRemoveList.Reverse())
                {
                    QueuedFilesService.QueuedFiles.RemoveAt(index);
                }
            }

            // The new objects that replaced previously selected rows become selected, so a
            // selection survives a row being swapped.
            if (keepSelection)
            {
                SongSelection.AddRange(selectedFilesRetained);
            }
        }


        /// <summary>
        /// In the analysis-queue view every unmatched item is kept. In other views an item is kept
        /// only if it belongs to the selected library and was added to the current collection, or
        /// no collection is selected.
        /// </summary>
        private void AddQueuedFileIfPendingSave(List<QueuedFile> queue, QueuedFile file)
        {
            if (_isAnalysisSelected)
            {
                queue.Add(file);
            }
            else if (file.Library == _currentSelectedLibrary)
            {
                // Don't include files from a queue/regular collection that haven't been saved yet.
                if (_currentCollectionId == null || file.InitialCollectionIds.Contains(_currentCollectionId.Value))
                {
                    queue.Add(file);
                }
            }
        }


        private void SetEditTagErrorMessages(IEnumerable<QueuedFile> queuedFiles)
        {
            // Errors are keyed by song ID. Only rows loaded from the database are marked with an
            // error.
            var errorList = _readTagErrors.ToDictionary(m => m.SongId, m => m);
            ReadTagsErrorMessage message = null;

            foreach (QueuedFile file in QueuedFilesService.QueuedFiles)
            {
                if (file.Song != null)
                {
                    if (file.IsFromDatabase && errorList.TryGetValue(file.Song.ID, out message))
                    {
                        file.ErrorText = message.ErrorText;
                        file.ErrorType = message.ErrorType;
                        file.Status = QueuedFileStatus.Error;
                    }
                }
            }
        }

        private void HandleExportSongs()
        {
            if (SongSelection.Any())
            {
                _exportService.ExportSongs(SongSelection.Select(s => s.Song)).OnError(task => _dialogService.ShowErrorMessage("Export failed."), TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// changes song in piano to next song
        /// </summary>
        private void HandleLoadNextSongInPiano(LoadNextSongInPianoMessage msg)
        {
            // Positions come from SongsView, so next and previous follow the grid's sorted and
            // filtered order.
            if (QueuedFilesService.QueuedFiles.Count == 0) return;

            if (SelectedFile != null && SelectedFile.Song != null)
            {
                var currentIndex = SongsView.IndexOf(SelectedFile);
                if (currentIndex == QueuedFilesService.QueuedFiles.Count - 1) return; // no more songs

                var nextFile = SongsView.GetItemAt(currentIndex + 1) as QueuedFile;
                if (nextFile != null)
                {
                    SelectOnlySong(nextFile);
                    if (nextFile.Song != null)
                        PlaySong(nextFile.Song, DisplaySongReason.DirectSelection, null);
                }
            }

            _messenger.Publish(new FocusPianoRequestedMessage());
        }
        /// <summary>
        /// changes song in piano to previous song
        /// </summary>
        private void HandleLoadPreviousSongInPiano(LoadPreviousSongInPianoMessage msg)
        {
            if (QueuedFilesService.QueuedFiles.Count == 0) return;

            if (SelectedFile != null && SelectedFile.Song != null)
            {
                var currentIndex = SongsView.IndexOf(SelectedFile);
                // At the first row there is nothing earlier, so the request is ignored.
                if (currentIndex == 0 ) return; // no more songs

                // If the selected row is not in the view, -1 becomes Count so that the step back
                // lands on the last row.
                if (currentIndex == -1) currentIndex = QueuedFilesService.QueuedFiles.Count;
                
                var nextFile = SongsView.GetItemAt(currentIndex - 1) as QueuedFile;
                if (nextFile != null)
                {
                    SelectOnlySong(nextFile);
                    if (nextFile.Song != null)
                        PlaySong(nextFile.Song, DisplaySongReason.Seek);
                }
            }

            _messenger.Publish(new FocusPianoRequestedMessage());
        }

        private void HandleReadTagsErrorMessage(ReadTagsErrorMessage errorMessage)
        {
            _readTagErrors.RemoveAll(m => m.SongId == errorMessage.SongId);
            _readTagErrors.Add(errorMessage);
        }

        /// <summary>
        /// Handle a request to play the next song in the Piano.
        /// </summary>
        private void HandlePlayNextSongRequest(PlayNextSongRequest request)
        {
            if (QueuedFilesService.QueuedFiles.Count == 0) return;

            int index = GetIndexOfCurrentSong(request.CurrentSongId, request.CurrentFileName);
            // At the last row the request is ignored. An index of -1, for a song not found, moves
            // to the first row.
            if (index == QueuedFilesService.QueuedFiles.Count - 1) return; // no more songs

            var file = SongsView.GetItemAt(index + 1) as QueuedFile;
            if (file != null)
            {
                SelectOnlySong(file);
                PlaySong(file.Song, DisplaySongReason.Seek, file.FullPath);
            }
        }

        /// <summary>
        /// Handle a request to play the previous song.
        /// </summary>
        private void HandlePlayPreviousSongRequest(PlayPreviousSongRequest request)
        {
            if (QueuedFilesService.QueuedFiles.Count == 0) return;

            int index = GetIndexOfCurrentSong(request.CurrentSongId, request.CurrentFileName);
            if (index == 0) return;

            if (index == -1) index = QueuedFilesService.QueuedFiles.Count;

            var file = SongsView.GetItemAt(index - 1) as QueuedFile;
            if (file != null)
            {
                SelectOnlySong(file);
                PlaySong(file.Song, DisplaySongReason.Seek, file.FullPath);
            }

        }


        /// <summary>
        /// Handle a request to play the specified song. This may happen if the specified song is different from the 
        /// selected song.
        /// </summary>
        private void HandlePlaySelectedSongRequest(PlaySelectedSongRequest request)
        {
            if (SelectedFile != null)
            {
                PlaySong(SelectedFile.Song, DisplaySongReason.PlayRequested, SelectedFile.FullPath);
            }
        }

        /// <summary>
        /// The selection is replaced by this one row and the grid is asked to scroll it into view.
        /// </summary>
        private void SelectOnlySong(QueuedFile song)
        {
            SongSelection.Clear();
            SongSelection.Add(song);
            OnScrollSelectedItemIntoViewRequested();
        }

        /// <summary>
        /// The song is found by ID first, then by file name for rows that have no song yet.
        /// </summary>
        private int GetIndexOfCurrentSong(Guid? currentSongId, string currentFileName)
        {
            int index = SongsView.IndexOf<QueuedFile>(s => s.Song != null && s.Song.ID == currentSongId);
            if (index < 0)
            {
                index = SongsView.IndexOf<QueuedFile>(f => f.FileName == currentFileName);
            }
            return index;
        }

        protected override void OnViewUnloaded()
        {
            base.OnViewUnloaded();

            // free up memory of item selection object.
            if (SongSelection.Count > 1000)
            {
                SongSelection.Clear();
            }
        }

        protected void OnScrollSelectedItemIntoViewRequested()
        {
            if (ScrollSelectionIntoViewRequested != null)
            {
                ScrollSelectionIntoViewRequested(this, EventArgs.Empty);
            }
        }

        private void MonitorColumnWidths()
        {
            // These subscriptions end on Unloaded, so they are set up again on every load.
            // Throttle collapses a burst of width changes from dragging, auto-size or reordering
            // into a single settings write.
            this.ObserveProperty(x => x.TitleColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Title", newWidth, IsTitleColumnEnabled); });

            this.ObserveProperty(x => x.ArtistColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Artist", newWidth, IsArtistColumnEnabled); });

            this.ObserveProperty(x => x.FileNameColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("File", newWidth, IsFileNameColumnEnabled); });

            this.ObserveProperty(x => x.KeyColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Key", newWidth, IsKeyColumnEnabled); });

            this.ObserveProperty(x => x.ReferenceKeyColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Reference Key", newWidth, IsReferenceKeyColumnEnabled); });

            this.ObserveProperty(x => x.TempoColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Tempo", newWidth, IsTempoColumnEnabled); });

            this.ObserveProperty(x => x.CuePointsColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("CuePoints", newWidth, IsCuePointsColumnEnabled); });

            this.ObserveProperty(x => x.ClippedPeaksColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("ClippedPeaks", newWidth, IsClippedPeaksColumnEnabled); });

            // throttling here to reduce frequency of write actions due to column reordering, as well as resizeing through
            // dragging the divider & double-clicking the divider to auto-size the column
            this.ObserveProperty(x => x.DateAddedColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("DateAdded", newWidth, IsDateAddedColumnEnabled); });

            this.ObserveProperty(x => x.EnergyColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Energy", newWidth, IsEnergyColumnEnabled); });

            this.ObserveProperty(x => x.StatusColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Status", newWidth, IsStatusColumnEnabled); });

            this.ObserveProperty(x => x.GroupingColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Grouping", newWidth, IsGroupingColumnEnabled); });

            this.ObserveProperty(x => x.GenreColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Genre", newWidth, IsGenreColumnEnabled); });

            this.ObserveProperty(x => x.AlbumColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Album", newWidth, IsAlbumColumnEnabled); });

            this.ObserveProperty(x => x.YearColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => { SaveColumnWidth("Year", newWidth, IsYearColumnEnabled); });
        }

        public void SaveColumnWidth(string columnName, double newWidth, bool isEnabled)
        {
            // Hidden columns are set to width 0, so saving only while enabled keeps the stored
            // width for when the column is shown again.
            if (isEnabled)
                _settingsProvider.SetSongColumnWidth(columnName, newWidth);
        }

        public void AddFolder(string path)
        {
            if (!IsValidPath(path))
            {
                _dialogService.ShowErrorMessage("The path you choose is not valid.");
                return;
            }

            try
            {
                // Folders are always added to the IxleLia library. The current collection is
                // passed only when that library is selected.
                var collectionId = _currentSelectedLibrary == LibraryTypes.IxleLia ? _currentCollectionId : default(Guid?);
                var task = _analysisQueueService.AddFolder(path, LibraryTypes.IxleLia, collectionId);
                _dialogService.ShowProgressAndReportErrors(task, "Adding files to queue");
            }
            catch (DirectoryNotFoundException)
            {
                _dialogService.ShowErrorMessage("The directory you selected could not be opened.");
            }
            catch (UnauthorizedAccessException)
            {
                _dialogService.ShowErrorMessage("Could not access data folder. Make sure your current user account has permission to access the Application Data folder.");
            }
        }

        public void AnalyzeFiles(IEnumerable<string> files)
        {
            try
            {
                var analyzeTask = _analysisQueueService.AddFiles(files, _currentSelectedLibrary, _currentCollectionId);
                _dialogService.ShowProgressAndReportErrors(analyzeTask, "Adding files to queue");
            }
            catch (UnauthorizedAccessException)
            {
                _dialogService.ShowErrorMessage("Could not access data folder. Make sure your current user account has permission to access the Application Data folder.");
            }
        }

        public void AnalyzeFiles(List<(string, List<CuePoint>)> files)
        {
            try
            {
                var analyzeTask = _analysisQueueService.AddFiles(files, _currentSelectedLibrary, _currentCollectionId);
                _dialogService.ShowProgressAndReportErrors(analyzeTask, "Adding files to queue");
            }
            catch (UnauthorizedAccessException)
            {
                _dialogService.ShowErrorMessage("Could not access data folder. Make sure your current user account has permission to access the Application Data folder.");
            }
        }

        /// <summary>
        /// Checks to see of the files and folders found in the specified path are valid.
        /// </summary>
        /// <param name="path">The path to check.</param>
        /// <returns>True if the path is valid (might have no audio files in it, but is valid)</returns>
        private bool IsValidPath(string path)
        {
            try
            {
                // GetFullPath throws for a malformed path, and any exception counts as invalid.
                // Whether the path exists is not checked here.
                Path.GetFullPath(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
