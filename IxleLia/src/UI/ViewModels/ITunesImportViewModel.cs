using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Autofac;
using Microsoft.Win32;
using IxleLia.Audio.ITunes;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Properties;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Lists iTunes playlists, lets the user pick some, maps each to a library collection by name,
    /// and sends their tracks off for analysis.
    /// </summary>
    public class ITunesImportViewModel : DialogViewModel
    {
        private ObservableCollection<ITunesPlaylist> _tunesPlaylists;

        private readonly ITunesLibraryService _service;
        private readonly Messenger _messenger;
        private readonly ICollectionManager _collectionManager;
        private readonly IDialogService _dialogService;

        public ItemSelection<ITunesPlaylist> PlaylistSelection { get; } = new ItemSelection<ITunesPlaylist>();

        #region Constructors

        /// <summary>
        /// Resolves its services from the application's container, so it only works once the WPF
        /// application object exists.
        /// </summary>
        public ITunesImportViewModel()
        {
            _service = ((App)System.Windows.Application.Current).Container.Resolve<ITunesLibraryService>();
            _messenger = ((App)System.Windows.Application.Current).Container.Resolve<Messenger>();
            _collectionManager = ((App)System.Windows.Application.Current).Container.Resolve<ICollectionManager>();
            _dialogService = ((App)System.Windows.Application.Current).Container.Resolve<IDialogService>();

            SetPlaylists();
            // IsAnyPlaylistSelected is computed from the selection, so it must be re-raised
            // whenever the selection changes.
            PlaylistSelection.SelectionChanged += (s, e) => RaisePropertyChanged("IsAnyPlaylistSelected");
        }

        [ExcludeFromCodeCoverage]
        public ITunesImportViewModel(ITunesLibraryService service, ICollectionManager collectionManager, Messenger messenger, IDialogService dialogService)
        {
            _service = service;
            _messenger = messenger;
            _collectionManager = collectionManager;
            _dialogService = dialogService;

            SetPlaylists();
            PlaylistSelection.SelectionChanged += (s, e) => RaisePropertyChanged("IsAnyPlaylistSelected");
        }

        #endregion

        #region Properties

        public bool IsAnyPlaylistSelected => PlaylistSelection?.Count > 0;

        public ICommand ImportPlaylists => Commands.GetOrCreateCommand(() => ImportPlaylists, HandleImportPlaylists);

        public ICommand RefreshList => Commands.GetOrCreateCommand(() => RefreshList, HandleRefreshList);

        public ICommand FindPlaylistFile => Commands.GetOrCreateCommand(() => FindPlaylistFile, HandleFindPlaylistFile);

        public ObservableCollection<ITunesPlaylist> ITunesPlaylists
        {
            get => _tunesPlaylists;
            set
            {
                _tunesPlaylists = value;
                RaisePropertyChanged("ITunesPlaylists");
            }
        }

        /// <summary>
        /// A playlist file loaded by hand also counts as installed, so the import list shows even
        /// without iTunes present.
        /// </summary>
        public bool ITunesInstalled => _service.IsAppInstalled() || HasPlaylists;

        protected bool HasPlaylists => _tunesPlaylists.Count > 0;

        public bool ShowDefaultITunesPlaylists
        {
            get => Settings.Default.EnableAllITunesPlaylistsImport;
            set
            {
                Settings.Default.EnableAllITunesPlaylistsImport = value;
                Settings.Default.Save();
                // Changing the setting reloads the list at once so the toggle takes effect without
                // a manual refresh.
                HandleRefreshList();
                RaisePropertyChanged(() => ShowDefaultITunesPlaylists);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// On any failure the list becomes empty rather than null, which HasPlaylists relies on
        /// when it reads Count.
        /// </summary>
        private void SetPlaylists()
        {
            try
            {
                _tunesPlaylists = new ObservableCollection<ITunesPlaylist>(_service.GetPlaylists());
            }
            catch (System.IO.IOException ex)
            {
                Tracing.TraceHandledError(ex);
                _tunesPlaylists = new ObservableCollection<ITunesPlaylist>();
                _dialogService.ShowErrorMessage("Could not open playlists. Another software may be using the playlists file. Close iTunes or any other software that might use this file and Retry at a later time.");

            }
            catch (Exception ex)
            {
                Tracing.TraceHandledError(ex);
                _tunesPlaylists = new ObservableCollection<ITunesPlaylist>();
                _dialogService.ShowErrorMessage("Could not open playlists from iTunes. Please Retry at a later time.");
            }
        }

        public void HandleFindPlaylistFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "XML Files (*.xml)|*.xml",
                FilterIndex = 0,
                DefaultExt = "xml",
            };

            var result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit false (cancel) skips loading.
            if (result != false)
            {
                // Process selected file 
                try
                {
                    var playlists = _service.GetPlaylistsFromFile(openFileDialog.FileName);
                    if (_tunesPlaylists is object)
                    {
                        foreach (var tunesPlaylist in playlists)
                        {
                            // Playlists already listed, matched by iTunes id, are skipped so
                            // loading the same file twice adds no duplicates.
                            if (ITunesPlaylists.All(pl => pl.ITunesPlaylistId != tunesPlaylist.ITunesPlaylistId))
                            {
                                ITunesPlaylists.Add(tunesPlaylist);
                            }
                        }
                    }
                    else
                    {
                        ITunesPlaylists = new ObservableCollection<ITunesPlaylist>(playlists);
                    }

                    // Loading a file can turn HasPlaylists true, which changes ITunesInstalled.
                    RaisePropertyChanged(() => ITunesInstalled);

                }
                catch (Exception ex)
                {
                    Tracing.TraceHandledError(ex);
                    _dialogService.ShowErrorMessage("Could not open playlists file. Please contact support for more information.");

                }
            }
        }

        /// <summary>
        /// Async void: exceptions are caught inside, and the dialog is closed whether or not the
        /// import succeeded.
        /// </summary>
        public async void HandleImportPlaylists()
        {
            try
            {
                var selectedPlaylists = PlaylistSelection;
                var existingPlaylists = await _collectionManager.GetCollections(null, false, false);

                foreach (var selectedPlaylist in selectedPlaylists)
                {
                    // Names compare case- and whitespace-insensitively, so "House " and "house"
                    // map to the same collection.
                    if (!existingPlaylists.Any(pl => pl.Name.ToLower().Trim() == selectedPlaylist.Name.ToLower().Trim()))
                    {
                        var type = LibraryTypes.IxleLia;
                        // The new collection id is written back onto the playlist so the
                        // file-to-collection mapping below can use it.
                        selectedPlaylist.Id = _collectionManager.AddCollectionIfDoesntExist(selectedPlaylist.Name, type, 0);

                        _messenger.Publish(new ITunesPlaylistCreatedMessage());
                    }
                    else
                    {
                        var existingPlaylist = existingPlaylists.First(pl => pl.Name.ToLower().Trim() == selectedPlaylist.Name.ToLower().Trim());
                        selectedPlaylist.Id = existingPlaylist.Id;
                    }
                }

                var fileNamesAndCollections = new Dictionary<string, List<Guid>>();

                // Track ids are unique only within one library file, so each file's playlists are
                // looked up on their own.
                foreach (var playlistsOfFile in selectedPlaylists.GroupBy(sp => sp.FilePath))
                foreach (var fileToAdd in FixITunesFilePaths(_service.GetFilePathsForTracks(playlistsOfFile)))
                {
                    // One file may belong to several selected playlists; it is queued once with
                    // every matching collection id.
                    var collectionsForFile =
                        playlistsOfFile.Where(sp => sp.TrackIds.Contains(fileToAdd.Key)).Select(sp => sp.Id).ToList();
                    // Two track ids may resolve to the same path; their collection ids are merged
                    // into the one entry for that path.
                    if (fileNamesAndCollections.TryGetValue(fileToAdd.Value, out var existingCollections))
                    {
                        existingCollections.AddRange(collectionsForFile.Except(existingCollections).ToList());
                    }
                    else
                    {
                        fileNamesAndCollections.Add(fileToAdd.Value, collectionsForFile);
                    }
                }

                StartAnalysisOfFilesFromITunes(fileNamesAndCollections);
            }
            catch (Exception ex)
            {
                Tracing.TraceHandledError(ex);
                _dialogService.ShowErrorMessage("Could not import playlists. Please retry again.");
            }
            Close(true);
        }

        private void StartAnalysisOfFilesFromITunes(Dictionary<string, List<Guid>> fileNamesAndCollections)
        {
            _messenger.Publish(new AnalyseNewAudioFilesMessage()
            {
                FileNamesAndCollections = fileNamesAndCollections,
            });
        }

        private IDictionary<int, string> FixITunesFilePaths(IEnumerable<KeyValuePair<int, string>> filePaths)
        {
            IDictionary<int, string> result = new Dictionary<int, string>();

            foreach (var nextPath in filePaths)
            {
                //Fix iTunes method to get the correct result for song url.
                string path = Uri.UnescapeDataString(nextPath.Value.Replace("file://localhost/", "").Replace("/", @"\"));
                // Throws on a repeated track id, since keys must be unique.
                result.Add(new KeyValuePair<int, string>(nextPath.Key, path));
            }

            return result;
        }

        public void HandleRefreshList()
        {
            try
            { 
                var playlists = _service.GetPlaylists();
                // Cleared only after the fetch succeeds, so a failed read leaves the current list
                // in place.
                ITunesPlaylists.Clear();
                
                foreach (var tunesPlaylist in playlists)
                {
                    if (ITunesPlaylists.All(pl => pl.ITunesPlaylistId != tunesPlaylist.ITunesPlaylistId))
                    {
                        ITunesPlaylists.Add(tunesPlaylist);
                    }
                }                
            }
            catch (System.IO.IOException ex)
            {
                Tracing.TraceHandledError(ex);
                _dialogService.ShowErrorMessage("Could not open playlists. Another software may be using the playlists file. Close iTunes or any other software that might use this file and Retry at a later time.");

            }
            catch (Exception ex)
            {
                Tracing.TraceHandledError(ex);
                _dialogService.ShowErrorMessage("Could not open playlists. Please Retry at a later time.");
            }
        }
        #endregion
    }
}
