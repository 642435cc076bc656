using IxleLia.Audio;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Messages;
using IxleLia.Models;
using IxleLia.Query;
using IxleLia.UI.ViewModels;
using NHibernate.Linq;
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using ISessionFactory = NHibernate.ISessionFactory;

namespace IxleLia.Services
{
    class AudioPlayerService : IService, IAudioPlayerService
    {
        public AudioPlayerService(
            Messenger messenger,
            Lazy<ISessionFactory> sessionFactory,
            ISettingsProvider settings,
            Func<AudioPlayerEngine> engineFactory,
            IFileUpdateManager fileUpdateManager,
            ISongEnergySegmentCache energySegmentCache,
            ICollectionManager collectionManager)
        {
            _messenger = messenger;
            _sessionFactory = sessionFactory;
            _settings = settings;
            _fileUpdateManager = fileUpdateManager;
            _energySegmentCache = energySegmentCache;
            _collectionManager = collectionManager;

            Engine = engineFactory.Invoke();

            Engine.Volume = settings.DefaultVolume;
            Engine.PropertyChanged += HandleEnginePropertyChanged;
            Engine.NextSongRequested += HandleNextSongRequested;
            Engine.PreviousSongRequested += HandlePreviousSongRequested;
            Engine.PlaySongRequested += HandlePlaySongRequested;

            SubscribeToMessages();

            _fileUpdateManager.FileUpdateBeginning += HandleFileUpdateBeginning;
        }

        private void HandleFileUpdateBeginning(object sender, FileUpdateEventArgs e)
        {
            // CurrentFileName holds the name without its extension, so the updated file's path is
            // brought to the same form.
            if (Path.GetFileNameWithoutExtension(e.File) != CurrentFileName) return;

            //We need to release the file so it doesn't get in the way of tagging
            Engine.Dispatcher.Invoke(new Action(() => Engine.TryReleaseMediaFile()));
        }

        public string CurrentFileName
        {
            get { lock (_lock) { return _currentFileName; } }
            set { lock (_lock) { _currentFileName = value; } }
        }

        private void HandlePreviousSongRequested(object sender, EventArgs e)
        {
            var message = new PlayPreviousSongRequest
            {
                CurrentFileName = CurrentFileName,
                CurrentSongId = _currentSongId
            };

            _messenger.Publish(message);
        }

        private void HandleNextSongRequested(object sender, EventArgs e)
        {
            var message = new PlayNextSongRequest
            {
                CurrentFileName = CurrentFileName,
                CurrentSongId = _currentSongId
            };

            _messenger.Publish(message);
        }

        private void HandlePlaySongRequested(object sender, EventArgs e)
        {
            var message = new PlaySelectedSongRequest();
            _messenger.Publish(message);
        }

        private void HandleEnginePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AudioPlayerEngine.Volume))
            {
                _settings.DefaultVolume = Engine.Volume;
            }
        }

        private void SubscribeToMessages()
        {
            _messenger.Messages<SongCreatingMessage>()
                .Delay(TimeSpan.FromSeconds(0.25))
                .ObserveOnDispatcher()
                .Subscribe(HandleSongCreated); // Just to display newly created song ASAP, sometimes files created quickly

            _messenger.Messages<ApplicationShuttingDownMessage>()
                .ObserveOnDispatcher()
                .Subscribe(HandleShutdown);

            _messenger.Messages<DisplaySongInAudioPlayerMessage>()
                .ObserveOnDispatcher()
                .Subscribe(HandleSongChanged);

            _messenger.Messages<TogglePlayMessage>()
                .ObserveOnDispatcher()
                .Subscribe(message => Engine.TogglePlayState());
        }

        private void HandleSongChanged(DisplaySongInAudioPlayerMessage message)
        {
            OpenSong(message);
        }

        public void OpenSong(DisplaySongInAudioPlayerMessage message)
        {
            var wasPlaying = Engine.MediaState;

            // Playback starts on an automatic interaction only if PlaySongsImmediately is set, on
            // a seek only if the player was already playing, and always on an explicit play
            // request.
            bool shouldStartPlayback = (message.Reason == UI.ViewModels.DisplaySongReason.AutoInteraction
                                        && _settings.PlaySongsImmediately)
                                       || (message.Reason == UI.ViewModels.DisplaySongReason.Seek
                                           && wasPlaying == MediaState.Playing)
                                       || (message.Reason == UI.ViewModels.DisplaySongReason.PlayRequested);

            // An empty Guid means the song has not been analysed, so it is opened from its path
            // alone.
            if (message.SongID == default(Guid))
            {
                OpenUnanalyzedSongFile(message.FilePath, shouldStartPlayback);
            }
            else
            {
                OpenSong(message.SongID, shouldStartPlayback);
            }

            _settings.LastFileInPlayer = message.FilePath;
            _settings.LastSongIdInPlayer = message.SongID;
        }

        public void OpenUnanalyzedSongFile(string filePath, bool startPlayback)
        {
            try
            {
                _isUpdatingCurrentSong = true;

                CheckForMissingFile(filePath);

                var previousState = Engine.MediaState;

                Engine.AudioFile = filePath;
                CurrentFileName = Path.GetFileNameWithoutExtension(filePath);
                Engine.AudioFileName = CurrentFileName;

                // Every analysis field is cleared so that nothing from the song loaded before is
                // still shown.
                _currentSongId = null;
                Engine.SongId = null;
                Engine.Tempo = 0;
                Engine.SongSegments = null;
                Engine.EnergySegments = null;
                Engine.SongName = null;
                Engine.ArtistName = null;
                Engine.MainKey = null;
                Engine.OverallEnergy = null;
                Engine.IsSongAnalyzed = false;

                SetInitialPlaybackPosition();

                if (startPlayback)
                {
                    Engine.Play();
                }
            }
            finally
            {
                _isUpdatingCurrentSong = false;
            }
        }

        public void OpenSong(Guid songId, bool startPlayback)
        {
            // This guard drops a call made while another load is still running, including a call
            // that comes back into this method during the load.
            if (_isUpdatingCurrentSong)
            {
                return;
            }

            try
            {
                _isUpdatingCurrentSong = true;

                var song = _collectionManager.GetSong(songId);
                var structure = _collectionManager.GetSongStructure(songId);

                // An id that is not in the collection marks the player invalid and unloads it; the
                // settings are still updated by the caller.
                if (song == null)
                {
                    Engine.IsInvalidSong = true;
                    UnloadSong();
                    return;
                }
                else
                {
                    Engine.IsInvalidSong = false;
                }

                CheckForMissingFile(song);

                _currentSongId = songId;

                Engine.AudioFile = song.File;
                CurrentFileName = Path.GetFileNameWithoutExtension(song.File);
                Engine.AudioFileName = CurrentFileName;

                Engine.Tempo = song.Tempo;
                Engine.SongSegments = GetValidSongSegments(structure);
                Engine.EnergySegments = GetValidEnergySegments(structure);
                Engine.SongName = song.SongName;
                Engine.ArtistName = song.ArtistName;
                Engine.MainKey = song.MainKey;
                Engine.OverallEnergy = song.OverallEnergy;
                Engine.SongId = song.ID;
                Engine.IsSongAnalyzed = true;

                ((App)Application.Current).LastLoadedSong = song;
                ((App)Application.Current).LastLoadedStructure = structure;

                SetInitialPlaybackPosition();

                if (startPlayback)
                {
                    Engine.Play();
                }
            }
            finally
            {
                _isUpdatingCurrentSong = false;
            }
        }

        private System.Collections.Generic.IList<SongSegment> GetValidSongSegments(SongStructure songStructure)
        {
            if (songStructure == null)
            {
                return null;
            }
            // Segments that are empty or reversed are dropped, e.g. a segment from 0:10 to 0:10 or
            // one ending at zero.
            return songStructure.KeySegments.Where(ks => (ks.EndTime > TimeSpan.Zero && ks.EndTime > ks.StartTime)).ToList();
        }

        private System.Collections.Generic.IList<SongEnergySegment> GetValidEnergySegments(SongStructure songStructure)
        {
            if (songStructure == null)
            {
                return null;
            }
            return songStructure.EnergySegments.Where(ks => (ks.EndTime > TimeSpan.Zero && ks.EndTime > ks.StartTime)).ToList();
        }

        private void CheckForMissingFile(Song song)
        {
            if (!File.Exists(song.File))
            {
                _messenger.Publish(new MissingFilesDetectedMessage { Files = new[] { new MissingFile() { FileName = song.File, SongName = song.SongName, SongId = song.ID } } });
            }
        }

        private void CheckForMissingFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                _messenger.Publish(new MissingFilesDetectedMessage { Files = new[] { new MissingFile() { FileName = filePath } } });
            }
        }

        private void SetInitialPlaybackPosition()
        {
            if (_settings.PlaybackOffset)
            {
                // The start point is a quarter of the way through the track, snapped to the grid;
                // e.g. a 4:00 track starts near 1:00.
                Engine.PlaybackPosition = Engine.SnapToBeatGrid(new TimeSpan((long)(Engine.Duration.Ticks * 0.25)), 32);
            }
        }

        private void HandleSongCreated(SongCreatingMessage message)
        {
            // CurrentFileName holds only the name without its extension, so the created song's
            // path is compared in that same form.
            var currentFilePath = CurrentFileName;

            if (message == null)
            {
                return;
            }

            if (Path.GetFileNameWithoutExtension(message.FilePath) != currentFilePath)
            {
                return;
            }

            // The id is set before the null checks, so a song created for the current file is
            // tracked even if its data cannot be loaded.
            _currentSongId = message.SongId;

            if (_collectionManager == null)
                return;

            var song = _collectionManager.GetSong(message.SongId);
            var structure = _collectionManager.GetSongStructure(message.SongId);

            if (Engine == null)
                return;

            if (song != null)
            {
                Engine.SongName = song.SongName;
                Engine.MainKey = song.MainKey;
                Engine.OverallEnergy = song.OverallEnergy;
                Engine.ArtistName = song.ArtistName;
                Engine.Tempo = song.Tempo;
            }

            if (structure != null)
            {
                // Unlike OpenSong, these segments are passed on without filtering out empty or
                // reversed ones.
                Engine.SongSegments = structure.KeySegments;
                Engine.EnergySegments = structure.EnergySegments;
            }
        }

        private Song TryFindSongByFileName(string fileName)
        {
            // Queries are serialised with the background query manager, and none are run once
            // shutdown has begun.
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (var session = _sessionFactory.Value.OpenStatelessSession())
                    {
                        var filePathHash = PathUtilities.CreateFilePathHash(fileName);

                        return session.Query<Song>()
                            .Fetch(s => s.Segments)
                            .FirstOrDefault(s => s.FilePathHash == filePathHash);
                    }
                }
            }

            return null;
        }

        private void HandleShutdown(ApplicationShuttingDownMessage message)
        {
            UnloadSong();
        }

        private void UnloadSong()
        {
            Engine.AudioFile = string.Empty;
            Engine.SongName = string.Empty;
            Engine.ArtistName = string.Empty;
            Engine.OverallEnergy = null;
            Engine.SongSegments = null;
            Engine.EnergySegments = null;
            // Shutdown clears the display to empty values, whereas opening an unanalysed file uses
            // null.
            Engine.MainKey = CamelotKey.None;
            Engine.Tempo = 0;
        }

        public AudioPlayerEngine Engine { get; private set; }
        private readonly Messenger _messenger;
        private readonly Lazy<ISessionFactory> _sessionFactory;
        private readonly ISettingsProvider _settings;
        private readonly IFileUpdateManager _fileUpdateManager;
        private readonly ISongEnergySegmentCache _energySegmentCache;
        private readonly ICollectionManager _collectionManager;
        private object _lock = new object();
        private bool _isUpdatingCurrentSong;
        public Guid? _currentSongId;
        private string _currentFileName;
        private EditableSongStructure _songStructure;
    }
}
