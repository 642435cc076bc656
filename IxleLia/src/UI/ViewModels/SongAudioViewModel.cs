/*
 * The song in the track player with its editable structure, as the waveform and the energy and key
 * segment editors show it. When the player moves to another analysed song its stored structure is
 * loaded as an EditableSongStructure on the player's beat grid; each edit of that structure (a
 * drag once it ends) is written back to the database and shown in the player's cue points.
 */
using System;
using System.ComponentModel;
using IxleLia.Audio;
using IxleLia.Data;
using IxleLia.Framework.UI;
using IxleLia.Models;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    public class SongAudioViewModel : ViewModel
    {
        private readonly IAudioPlayerService _audioPlayerService;
        private Song _currentSong;
        private EditableSongStructure _songStructure;

        public SongAudioViewModel(IAudioPlayerService audioPlayerService, ICollectionManager collectionManager)
        {
            _audioPlayerService = audioPlayerService;
            CollectionManager = collectionManager;
            Engine.PropertyChanged += HandleEnginePropertyChanged;
        }

        public ICollectionManager CollectionManager { get; }

        public AudioPlayerEngine Engine => _audioPlayerService.Engine;

        public PreparationDeck Deck => PreparationDeck.Instance;

        public Song CurrentSong
        {
            get { return _currentSong; }
            private set
            {
                _currentSong = value;
                RaisePropertyChanged(() => CurrentSong);
            }
        }

        public EditableSongStructure SongStructure
        {
            get { return _songStructure; }
            private set
            {
                if (_songStructure != null)
                {
                    _songStructure.SegmentsChanged -= HandleSegmentsChanged;
                    _songStructure.EndedInteractiveEdit -= HandleEndedInteractiveEdit;
                }
                _songStructure = value;
                if (_songStructure != null)
                {
                    _songStructure.SegmentsChanged += HandleSegmentsChanged;
                    _songStructure.EndedInteractiveEdit += HandleEndedInteractiveEdit;
                }
                RaisePropertyChanged(() => SongStructure);
            }
        }

        private void HandleEnginePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(AudioPlayerEngine.SongId))
            {
                return;
            }

            if (Engine.SongId.HasValue)
            {
                UpdateCurrentSong(Engine.SongId.Value);
            }
            else
            {
                CurrentSong = null;
                SongStructure = null;
            }
        }

        /// <summary>
        /// Reads the song and its structure again, e.g. after its beat grid was corrected.
        /// </summary>
        public void UpdateCurrentSong(Guid songId)
        {
            CurrentSong = CollectionManager.GetSong(songId);
            var structure = CollectionManager.GetSongStructure(songId);
            SongStructure = CurrentSong == null || structure == null
                ? null
                : EditableSongStructure.FromSongStructure(structure, false, CurrentSong.Tempo ?? 0, Engine.Duration);
        }

        /// <summary>
        /// Plays the song from the start of the segment.
        /// </summary>
        public void PlaySegment(EditableSegment segment)
        {
            if (segment == null || SongStructure?.BeatGrid == null)
            {
                return;
            }

            Engine.PlaybackPosition = TimeSpan.FromSeconds(SongStructure.BeatGrid.BeatToTime(segment.StartBeat));
            Engine.Play();
        }

        private void HandleSegmentsChanged(object sender, EventArgs e)
        {
            // A drag is saved once, when it ends.
            if (SongStructure != null && !SongStructure.IsInInteractiveEdit)
            {
                SaveSongStructure();
            }
        }

        private void HandleEndedInteractiveEdit(object sender, EventArgs e)
        {
            SaveSongStructure();
        }

        private async void SaveSongStructure()
        {
            if (CurrentSong == null || SongStructure == null)
            {
                return;
            }

            var structure = SongStructure.ToSongStructure();
            Engine.SongSegments = structure.KeySegments;
            Engine.EnergySegments = structure.EnergySegments;
            await CollectionManager.UpdateSongStructure(CurrentSong.ID, structure);
        }
    }
}
