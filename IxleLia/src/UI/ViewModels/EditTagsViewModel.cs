using Autofac.Features.OwnedInstances;
using LANRAVAN.Infrastructure.Extensions;
using IxleLia.Data;
using IxleLia.Features.TagEditing;
using IxleLia.Framework.Collections;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Services;
using IxleLia.UI.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using TagLib;
using MessengerScope = IxleLia.Framework.UI.ScopedMessenger;
namespace IxleLia.UI.ViewModels
{
    public class EditTagsViewModel : ViewModel
    {
        /// <summary>
        /// Owned instances tie the editor's and search view model's lifetimes to this view model's
        /// scope.
        /// </summary>
        private readonly Owned<TagEditor> _tagEditor;
        private readonly Owned<TagEditorTextSeachViewModel> _tagEditorTextSearchViewModel;
        private readonly IDialogService _dialogService;
        private readonly MessengerScope _localMessenger;
        private readonly Framework.Messenger _messenger;
        private readonly ICollectionManager _collectionManager;
        private readonly ISettingsProvider _settingsProvider;
        private Guid? _selectedCollectionId;
        private IList<int> _selectedEnergyLevels;
        private string _highlightedText;
        private string _busyStatus;
        private CollectionType _selectedCollectionType;
        private LibraryTypes _selectedLibraryType = LibraryTypes.ITunes;
        private DataGridCellInfo _selectedCell;
        private double _artistColumnWidth;
        private double _titleColumnWidth;
        private double _keyColumnWidth;
        private double _tempoColumnWidth;
        private double _energyColumnWidth;
        private double _albumColumnWidth;
        private double _genreColumnWidth;
        private double _groupingColumnWidth;
        private double _commentsColumnWidth;
        private double _volumeColumnWidth;
        private double _clippedPeaksColumnWidth;
        private double _hasId3v1ColumnWidth;
        private double _hasId3v2ColumnWidth;
        private double _hasSeratoColumnWidth;
        private double _hasTraktorColumnWidth;
        /// <summary>
        /// Busy starts as true so neither the grid nor the empty message shows before the first
        /// status update.
        /// </summary>
        private bool _isBusy = true;
        private Dictionary<string, Action<double>> _columnWidthSetterLookup = new Dictionary<string, Action<double>>();

        public EditTagsViewModel(Owned<TagEditor> tagEditor, Owned<TagEditorTextSeachViewModel> tagEditorTextSearchViewModel, IDialogService dialogService, MessengerScope localMessenger, Framework.Messenger messenger, ICollectionManager collectionManager, ISettingsProvider settingsProvider)
        {
            _tagEditor = tagEditor;
            _tagEditorTextSearchViewModel = tagEditorTextSearchViewModel;
            _dialogService = dialogService;
            _messenger = messenger;
            _localMessenger = localMessenger;
            _collectionManager = collectionManager;
            _settingsProvider = settingsProvider;
            // The child view models receive this instance and act through its public Do methods.
            GlobalReplaceViewModel = new EditTagsGlobalReplaceViewModel(this);
            RemoveSpacesViewModel = new EditTagsRemoveExtraSpacesViewModel(this);
            RenameFilesViewModel = new EditTagsRenameFilesViewModel(this);
            EditTagsFixAudioIssuesViewModel = new EditTagsFixAudioIssuesViewModel(this, _settingsProvider);
            // The editor's change notifications are forwarded under this class's property names.
            // ChangesText is derived from ChangesSongCount, so it is raised on the same source
            // property.
            ConnectPropertyNotifications(TagEditor, t => t.HasChanges, () => HasChanges);
            ConnectPropertyNotifications(TagEditor, t => t.ChangesSongCount, () => ChangesSongCount);
            ConnectPropertyNotifications(TagEditor, t => t.ChangesSongCount, () => ChangesText);
            // The search box's text filters the rows the editor has loaded.
            TagEditorTextSearch.ObservePropertyChanged(t => t.SearchText)
                .Subscribe(u => TagEditor.UpdateSearchText(TagEditorTextSearch.SearchText));
            SetupColumnWidthSetterLookup();
        }

        private void UpdateBusyStatus()
        {
            // The overlay shows only while the editor is searching and also asks for a busy
            // display. A search that sets ShowBusy to false runs without blocking the grid.
            IsBusy = TagEditor.IsSearching && TagEditor.ShowBusy;
            var busyProgress = TagEditor.BusyProgress;

            if (IsBusy)
            {
                // Item2 is the total file count. While it is 0 the total is not known yet, so a
                // generic message shows instead of "file x of 0". For example, (3, 40) reads
                // "Reading tags from file 3 of 40".
                if (busyProgress.Item2 > 0)
                {
                    BusyStatus = busyProgress.Map(p => $"Reading tags from file {p.Item1} of {p.Item2}");
                }
                else
                {
                    BusyStatus = "Loading...";
                }
            }
            else
            {
                // Null rather than an empty string clears the status once loading ends. The save
                // and rename paths reset it to "" instead.
                BusyStatus = null;
            }
        }

        protected override void OnViewLoaded()
        {
            // Tag reading is paused whenever the view is unloaded and resumed here. It must be
            // unpaused before the filter runs so the refilter can start reading.
            TagEditor.PauseTagReading = false;
            SubscribeToMessages();
            RefreshColumnWidths();
            // Its subscriptions end on Unloaded, so each load watches the widths again.
            MonitorColumnWidths();
            RefilterRows();

            // These subscriptions end on Unloaded, so each load subscribes again. Any of the three
            // properties can change the overlay, so all three recompute the same status.
            TagEditor.ObservePropertyChanged(t => t.IsSearching)
                .TakeUntil(Unloaded)
                .Subscribe(u => UpdateBusyStatus());

            TagEditor.ObservePropertyChanged(t => t.ShowBusy)
                .TakeUntil(Unloaded)
                .Subscribe(u => UpdateBusyStatus());

            TagEditor.ObservePropertyChanged(t => t.BusyProgress)
                .TakeUntil(Unloaded)
                .Subscribe(u => UpdateBusyStatus());

            // This sets the initial status, because the observers above fire only on later
            // changes.
            UpdateBusyStatus();
            TagEditor.OnViewLoaded();
        }

        protected override void OnViewUnloaded()
        {
            // The pause comes before the editor's own unload handling, so no further reads start
            // while it tears down.
            TagEditor.PauseTagReading = true;
            TagEditor.OnViewUnloaded();
        }

        private void SubscribeToMessages()
        {
            // Messages can arrive off the UI thread. They are marshalled to the dispatcher before
            // they touch bound state or refilter.
            _localMessenger
                .Messages<SelectedCollectionChangedMessage>()
                .TakeUntil(Unloaded)
                .ObserveOnDispatcher()
                .Subscribe(UpdateCollectionFilter);

            _messenger
                .Messages<TagEditorResultsUpdatedMessage>()
                .TakeUntil(Unloaded)
                .ObserveOnDispatcher()
                .Subscribe(HandleTagEditorUpdated);
        }

        private void UpdateCollectionFilter(SelectedCollectionChangedMessage selectedCollectionChangedMessage)
        {
            // A specific collection id is kept only when the message's CollectionType is the
            // default value. Any other collection type clears the id, so filtering then relies on
            // the type, library and energy levels alone.
            _selectedCollectionId = selectedCollectionChangedMessage.CollectionType != default(CollectionType)
                                        ? null
                                        : selectedCollectionChangedMessage.CollectionId;
            // The energy levels, library type and collection type are copied as given, even when
            // null. RefilterRows passes all of them to the tag editor together.
            _selectedEnergyLevels = selectedCollectionChangedMessage.EnergyLevels;
            _selectedLibraryType = selectedCollectionChangedMessage.LibraryType;
            _selectedCollectionType = selectedCollectionChangedMessage.CollectionType;

            RefilterRows();
        }

        private void HandleTagEditorUpdated(TagEditorResultsUpdatedMessage message)
        {
            // The track list may have changed, so both visibility flags are recomputed. They
            // depend on Tracks, which raises no notification through this class.
            RaisePropertyChanged(() => ShowNoTracksMessage);
            RaisePropertyChanged(() => ShowEditTagsGrid);
        }

        private void SetupColumnWidthSetterLookup()
        {
            // Keys must match the column names stored in the settings. A stored name with no entry
            // here is traced and skipped in SetColumnWidth.
            _columnWidthSetterLookup.Add("Artist", width => ArtistColumnWidth = width);
            _columnWidthSetterLookup.Add("Title", width => TitleColumnWidth = width);
            _columnWidthSetterLookup.Add("Key", width => KeyColumnWidth = width);
            _columnWidthSetterLookup.Add("Tempo", width => TempoColumnWidth = width);
            _columnWidthSetterLookup.Add("Energy", width => EnergyColumnWidth = width);
            _columnWidthSetterLookup.Add("Album", width => AlbumColumnWidth = width);
            _columnWidthSetterLookup.Add("Genre", width => GenreColumnWidth = width);
            _columnWidthSetterLookup.Add("Comments", width => CommentsColumnWidth = width);
            _columnWidthSetterLookup.Add("Grouping", width => GroupingColumnWidth = width);
            _columnWidthSetterLookup.Add("Volume", width => VolumeColumnWidth = width);
            _columnWidthSetterLookup.Add("ClippedPeaks", width => ClippedPeaksColumnWidth = width);
            _columnWidthSetterLookup.Add("HasID3v1", width => HasID3v1ColumnWidth = width);
            _columnWidthSetterLookup.Add("HasID3v2", width => HasID3v2ColumnWidth = width);
            _columnWidthSetterLookup.Add("HasSerato", width => HasSeratoColumnWidth = width);
            _columnWidthSetterLookup.Add("HasTraktor", width => HasTraktorColumnWidth = width);
        }

        private void RefreshColumnWidths()
        {
            foreach (var column in _settingsProvider.EditTagColumnSettings)
            {
                SetColumnWidth(column);
            }
        }

        private void SetColumnWidth(SongColumn column)
        {
            Action<double> widthSetter = null;
            // An unknown column name is not fatal. Its width is left at its current value.
            if (!_columnWidthSetterLookup.TryGetValue(column.Name, out widthSetter))
            {
                Tracing.TraceHandledError($"WidthSetter not setup for column name \"{column.Name} \"");
                return;
            }

            widthSetter(column.Width);
        }

        private void MonitorColumnWidths()
        {
            // Throttling saves a width only after it has stopped changing for the throttle
            // interval. A drag resize therefore writes the setting once rather than on every
            // pixel.
            this.ObserveProperty(x => x.ArtistColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Artist", newWidth.Value));

            this.ObserveProperty(x => x.TitleColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Title", newWidth.Value));

            this.ObserveProperty(x => x.KeyColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Key", newWidth.Value));

            this.ObserveProperty(x => x.TempoColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Tempo", newWidth.Value));

            this.ObserveProperty(x => x.ClippedPeaksColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("ClippedPeaks", newWidth.Value));

            this.ObserveProperty(x => x.EnergyColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Energy", newWidth.Value));

            this.ObserveProperty(x => x.GroupingColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Grouping", newWidth.Value));

            this.ObserveProperty(x => x.GenreColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Genre", newWidth.Value));

            this.ObserveProperty(x => x.AlbumColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Album", newWidth.Value));

            this.ObserveProperty(x => x.CommentsColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("Comments", newWidth.Value));

            this.ObserveProperty(x => x.HasID3v1ColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("HasID3v1", newWidth.Value));

            this.ObserveProperty(x => x.HasID3v2ColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("HasID3v2", newWidth.Value));

            this.ObserveProperty(x => x.HasSeratoColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("HasSerato", newWidth.Value));

            this.ObserveProperty(x => x.HasTraktorColumnWidth)
                .TakeUntil(Unloaded)
                .Throttle(CommonConstants.ColumnWidthThrottle)
                .Subscribe(newWidth => SaveColumnWidth("HasTraktor", newWidth.Value));
        }

        private void SaveColumnWidth(string columnName, double newWidth)
        {
            _settingsProvider.SetEditTagColumnWidth(columnName, newWidth);
        }

        #region Properties

        public bool HasChanges => TagEditor.HasChanges;

        public int ChangesSongCount => TagEditor.ChangesSongCount;

        public string BusyStatus
        {
            get
            {
                return _busyStatus;
            }

            set
            {
                _busyStatus = value;
                RaisePropertyChanged(() => BusyStatus);
            }
        }

        public string ChangesText
        {
            get
            {
                // 0 gives an empty label, 1 gives "1 Song Changed", and 5 gives "5 Songs Changed".
                if (ChangesSongCount == 0)
                {
                    return "";
                }

                if (ChangesSongCount == 1)
                {
                    return "1 Song Changed";
                }

                return $"{ChangesSongCount} Songs Changed";
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                // Busy state controls which of the grid and the empty message is visible, so both
                // are raised together with it.
                _isBusy = value;
                RaisePropertyChanged(() => IsBusy);
                RaisePropertyChanged(() => ShowEditTagsGrid);
                RaisePropertyChanged(() => ShowNoTracksMessage);
            }
        }

        public bool ShowNoTracksMessage
        {
            get
            {
                // This is true only after the view has loaded, loading has finished and no tracks
                // remain. It and ShowEditTagsGrid are never both true, and both are false while
                // busy or before load.
                return !TagEditor.Tracks.Any()
                    && IsViewLoaded
                    && !IsBusy;
            }
        }

        public bool ShowEditTagsGrid
        {
            get
            {
                return !IsBusy
                    && IsViewLoaded
                    && TagEditor.Tracks.Any();
            }
        }

        public string HighlightedText
        {
            get
            {
                return _highlightedText;
            }

            set
            {
                _highlightedText = value;
                RaisePropertyChanged(() => HighlightedText);
            }
        }

        public DataGridCellInfo SelectedCell
        {
            get { return _selectedCell; }
            set
            {
                _selectedCell = value;

                // A cleared or invalid selection keeps the last song notification untouched.
                // LastSelectedSong itself then returns null.
                if (_selectedCell.IsValid)
                {
                    RaisePropertyChanged(() => LastSelectedSong);
                }
            }
        }

        public Song LastSelectedSong
        {
            get
            {
                if (!_selectedCell.IsValid)
                {
                    return null;
                }

                // Every row item in the grid is expected to be an EditableTrackTagsModel. Any
                // other item makes this cast throw.
                var tagModel = (EditableTrackTagsModel)_selectedCell.Item;

                return _collectionManager.GetSong(tagModel.SongId, false);
            }
        }

        public DataGridLength ArtistColumnWidth
        {
            // A double converts to a pixel-unit DataGridLength. The setter keeps only the numeric
            // Value, so star or auto widths are stored as plain numbers.
            get { return (DataGridLength)_artistColumnWidth; }
            set
            {
                // Setting any width property raises its notification. The observer set up in
                // MonitorColumnWidths picks that up and persists the value.
                _artistColumnWidth = value.Value;
                RaisePropertyChanged(() => ArtistColumnWidth);
            }
        }

        public DataGridLength TitleColumnWidth
        {
            get { return (DataGridLength)_titleColumnWidth; }
            set
            {
                _titleColumnWidth = value.Value;
                RaisePropertyChanged(() => TitleColumnWidth);
            }
        }

        public DataGridLength KeyColumnWidth
        {
            get { return (DataGridLength)_keyColumnWidth; }
            set
            {
                _keyColumnWidth = value.Value;
                RaisePropertyChanged(() => KeyColumnWidth);
            }
        }

        public DataGridLength TempoColumnWidth
        {
            get { return (DataGridLength)_tempoColumnWidth; }
            set
            {
                _tempoColumnWidth = value.Value;
                RaisePropertyChanged(() => TempoColumnWidth);
            }
        }

        public DataGridLength EnergyColumnWidth
        {
            get { return (DataGridLength)_energyColumnWidth; }
            set
            {
                _energyColumnWidth = value.Value;
                RaisePropertyChanged(() => EnergyColumnWidth);
            }
        }

        public DataGridLength AlbumColumnWidth
        {
            get { return (DataGridLength)_albumColumnWidth; }
            set
            {
                _albumColumnWidth = value.Value;
                RaisePropertyChanged(() => AlbumColumnWidth);
            }
        }

        public DataGridLength GenreColumnWidth
        {
            get { return (DataGridLength)_genreColumnWidth; }
            set
            {
                _genreColumnWidth = value.Value;
                RaisePropertyChanged(() => GenreColumnWidth);
            }
        }

        public DataGridLength GroupingColumnWidth
        {
            get { return (DataGridLength)_groupingColumnWidth; }
            set
            {
                _groupingColumnWidth = value.Value;
                RaisePropertyChanged(() => GroupingColumnWidth);
            }
        }

        public DataGridLength CommentsColumnWidth
        {
            get { return (DataGridLength)_commentsColumnWidth; }
            set
            {
                _commentsColumnWidth = value.Value;
                RaisePropertyChanged(() => CommentsColumnWidth);
            }
        }

        public DataGridLength VolumeColumnWidth
        {
            get { return (DataGridLength)_volumeColumnWidth; }
            set
            {
                _volumeColumnWidth = value.Value;
                RaisePropertyChanged(() => VolumeColumnWidth);
            }
        }

        public DataGridLength ClippedPeaksColumnWidth
        {
            get { return (DataGridLength)_clippedPeaksColumnWidth; }
            set
            {
                _clippedPeaksColumnWidth = value.Value;
                RaisePropertyChanged(() => ClippedPeaksColumnWidth);
            }
        }

        public DataGridLength HasID3v1ColumnWidth
        {
            get { return (DataGridLength)_hasId3v1ColumnWidth; }
            set
            {
                _hasId3v1ColumnWidth = value.Value;
                RaisePropertyChanged(() => HasID3v1ColumnWidth);
            }
        }

        public DataGridLength HasID3v2ColumnWidth
        {
            get { return (DataGridLength)_hasId3v2ColumnWidth; }
            set
            {
                _hasId3v2ColumnWidth = value.Value;
                RaisePropertyChanged(() => HasID3v2ColumnWidth);
            }
        }

        public DataGridLength HasSeratoColumnWidth
        {
            get { return (DataGridLength)_hasSeratoColumnWidth; }
            set
            {
                _hasSeratoColumnWidth = value.Value;
                RaisePropertyChanged(() => HasSeratoColumnWidth);
            }
        }

        public DataGridLength HasTraktorColumnWidth
        {
            get { return (DataGridLength)_hasTraktorColumnWidth; }
            set
            {
                _hasTraktorColumnWidth = value.Value;
                RaisePropertyChanged(() => HasTraktorColumnWidth);
            }
        }

        private void RefilterRows()
        {
            // The editor's current text search string is passed back unchanged, so changing the
            // collection keeps any active text search.
            TagEditor.SetFiltersAndSearch(_selectedLibraryType, _selectedCollectionId, _selectedCollectionType, TagEditor.TagSearchString, _selectedEnergyLevels);
        }

        private TagEditor TagEditor => _tagEditor.Value;

        public TagEditorTextSeachViewModel TagEditorTextSearch => _tagEditorTextSearchViewModel.Value;

        public EditTagsGlobalReplaceViewModel GlobalReplaceViewModel { get; }

        public EditTagsRemoveExtraSpacesViewModel RemoveSpacesViewModel { get; }

        public EditTagsRenameFilesViewModel RenameFilesViewModel { get; }

        public EditTagsFixAudioIssuesViewModel EditTagsFixAudioIssuesViewModel { get; }

        #endregion Properties

        #region Commands

        public ICommand RemovePictureCommand => Commands.GetOrCreateCommand(DoRemovePicture);

        public ICommand ReplacePictureCommand => Commands.GetOrCreateCommand(DoReplacePicture);

        public ICommand RemoveID3v1TagsCommand => Commands.GetOrCreateCommand(DoRemoveID3v1Tags);

        public ICommand UndoChangesCommand => Commands.GetOrCreateCommand(() => TagEditor.UndoChanges());

        public ICommand HandleGridViewChangedCommand => Commands.GetOrCreateCommand(HandleGridViewChanged);

        private void DoRemovePicture(object parameter)
        {
            var tagViewModel = parameter as EditableTrackTagsModel;
            if (tagViewModel == null)
            {
                return;
            }

            // Clearing the picture only edits the model. The file changes when the changes are
            // saved.
            tagViewModel.Picture = null;
        }

        private void DoReplacePicture(object parameter)
        {
            var tagViewModel = parameter as EditableTrackTagsModel;
            if (tagViewModel == null)
            {
                return;
            }

            // The callback runs only when the dialog returns files. Multi-select is off, so the
            // first entry is the one chosen file.
            _dialogService.ShowChooseFilesDialog("Image Files (*.jpg;*.png)|*.jpg;*.png", false).WhenHasValue(files =>
            {
                // The picture is built from the file path when the dialog closes, so a missing or
                // unreadable image surfaces here.
                var picture = new Picture(files[0]);
                tagViewModel.Picture = picture;
            });
        }

        public ICommand SaveChangesCommand => Commands.GetOrCreateCommand(HandleSaveChanges);

        /// <summary>
        /// Exceptions from the save are not caught here. The finally block still clears the busy
        /// overlay so the grid becomes usable again.
        /// </summary>
        private async void HandleSaveChanges()
        {
            try
            {
                // Busy is set before awaiting, so the grid is hidden for the whole save.
                IsBusy = true;
                BusyStatus = "Saving";
                await TagEditor.SaveChangedTracksAsync();
            }
            finally
            {
                IsBusy = false;
                BusyStatus = "";
            }
        }

        public ChildMonitoringBulkUpdateObservableCollection<EditableTrackTagsModel> Tracks => TagEditor.Tracks;

        /// <summary>
        /// A new array is built on each call, so selection changes made by a caller do not carry
        /// over. Text fields are selected by default, while Key, Energy and BPM are not.
        /// </summary>
        public IList<TagSelectorListItem> GetTagSelectorListItems()
        {
            return new[]{
                new TagSelectorListItem {
                    Label = "Title",
                    IsSelected = true,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Title,
                        Setter = (m,value) => m.Title = value
                    }
                },
                new TagSelectorListItem {
                    Label = "Artist",
                    IsSelected = true,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Artist,
                        Setter = (m,value) => m.Artist = value
                    }
                },
                new TagSelectorListItem {
                    Label = "Album",
                    IsSelected = true,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Album,
                        Setter = (m,value) => m.Album = value
                    }
                },
                new TagSelectorListItem {
                    Label = "Genre",
                    IsSelected = true,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Genre,
                        Setter = (m,value) => m.Genre = value
                    }
                },
                new TagSelectorListItem {
                    Label = "Grouping",
                    IsSelected = true,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Grouping,
                        Setter = (m,value) => m.Grouping = value
                    }
                },
                new TagSelectorListItem {
                    Label = "Year",
                    IsSelected = true,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Year.ToString(),
                        Setter = (m,value) => m.Year = value.ConvertToNullableInt()
                    }
                },
                new TagSelectorListItem {
                    Label = "Comments",
                    IsSelected = true,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Comments,
                        Setter = (m,value) => m.Comments = value
                    }
                },
                new TagSelectorListItem {
                    Label = "Key",
                    IsSelected = false,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Key,
                        Setter = (m,value) => m.Key = value
                    }
                },
                new TagSelectorListItem {
                    Label = "Energy",
                    IsSelected = false,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Energy.ToString(),
                        Setter = (m,value) => m.Energy = value.ConvertToNullableInt()
                    }
                },
                new TagSelectorListItem {
                    Label = "BPM",
                    IsSelected = false,
                    TagAccessor = new TagAccessor {
                        Getter = m => m.Tempo.ToString(),
                        Setter = (m,value) => m.Tempo = value.ConvertToNullableInt()
                    }
                }
            };
        }

        private void HandleGridViewChanged(object parameter)
        {
            // The parameter is cast with "as", so an argument of another type reaches
            // LoadTracksInView as null.
            var e = parameter as DataGridViewEventArgs<EditableTrackTagsModel>;
            TagEditor.LoadTracksInView(e);
        }

        public void DoReplace(string searchString, string replacementString, List<TagAccessor> selectedAccessors)
        {
            TagEditor.DoReplace(searchString, replacementString, selectedAccessors);
        }

        public void DoRemoveExtraSpaces(List<TagAccessor> selectedAccessors)
        {
            TagEditor.DoRemoveExtraSpaces(selectedAccessors);
        }

        public void DoRemoveID3v1Tags()
        {
            TagEditor.DoRemoveID3v1Tags();
        }

        /// <summary>
        /// Only application and IO errors are shown to the user as a message. Other exceptions
        /// propagate out of this async void method after the finally block runs.
        /// </summary>
        public async void DoRenameFiles(List<TagAccessor> selectedAccessors)
        {
            try
            {
                IsBusy = true;
                BusyStatus = "Renaming Files";
                await TagEditor.DoRenameFilesAsync(selectedAccessors);
            }
            catch (Exception e) when (e is IxleLiaException || e is System.IO.IOException)
            {
                _dialogService.ShowErrorMessage(e.Message);
            }
            finally
            {
                // The finally block runs on success, on a handled error and on an unhandled error,
                // so the busy state never stays set.
                IsBusy = false;
                BusyStatus = "";
            }
        }

        #endregion Commands
    }
}
