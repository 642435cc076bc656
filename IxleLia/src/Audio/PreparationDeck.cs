using System;
using Danceability.AudioEngine;
using System.Linq.Expressions;
using IxleLia.Framework.Extensions;

namespace IxleLia.Audio
{
    /// <summary>
    /// Singleton wrapper around the engine's preparation deck, holding the analysis status and the
    /// view state.
    /// </summary>
    public class PreparationDeck : Deck
    {
        private static readonly TimeSpan SeekInterval = TimeSpan.FromSeconds(1);

        private QueuedSongStatus _analysisStatus;

        public static readonly PreparationDeck Instance = new PreparationDeck();

        private readonly string SongNamePropertyName;
        private readonly string ArtistPropertyName;
        private readonly string IsPersonalizedPropertyName;

        private PreparationDeck()
            : base(Core.PreparationDeck)
        {
            // Property names are taken from expressions so a rename cannot leave stale
            // notification strings.
            SongNamePropertyName = SymbolExtensions.GetPropertySymbol<string>(() => SongName);
            ArtistPropertyName = SymbolExtensions.GetPropertySymbol<string>(() => Artist);
            IsPersonalizedPropertyName = SymbolExtensions.GetPropertySymbol<bool>(() => IsPersonalized);
        }

        protected new Danceability.AudioEngine.PreparationDeck CoreDeck
        {
            get { return (Danceability.AudioEngine.PreparationDeck)base.CoreDeck; }
        }

        const double MaxZoom = 1000;
        public double MaxZoomLevel { get { return MaxZoom; } }

        public QueuedSongStatus AnalysisStatus
        {
            get { return _analysisStatus; }
            set
            {
                _analysisStatus = value;
                this.RaisePropertyChanged(() => AnalysisStatus);
            }
        }

        private bool _isPersonalized;
        public bool IsPersonalized
        {
            get { return _isPersonalized; }
            set 
            {
                _isPersonalized = value;
                this.RaisePropertyChanged(() => this.IsPersonalized);
            }
        }

        public Guid SongId { get; set; }

        private double _zoomLevel;
        public double ZoomLevel
        {
            get { return _zoomLevel; }
            set 
            {
                _zoomLevel = value;
                this.RaisePropertyChanged(() => this.ZoomLevel);
            }
        }

        public void SetAnalysisStatusText()
        {
            // Always flags a media error, so the status text is shown through the error message. A
            // status with no matching case keeps the previous message.
            this.HasMediaError = true;
            switch (this.AnalysisStatus)
            {
                case QueuedSongStatus.Queued:
                    this.ErrorMessage = "Audio file queued for analysis";
                    break;
                case QueuedSongStatus.Removed:
                    this.ErrorMessage = "Audio file removed from deck";
                    break;
                case QueuedSongStatus.Reading:
                case QueuedSongStatus.DetectingStructure:
                case QueuedSongStatus.UpdatingFile:
                    this.ErrorMessage = "Audio file analysis in progress";
                    break;
                case QueuedSongStatus.Error:
                    this.ErrorMessage = "Audio file analysis error";
                    break;
                case QueuedSongStatus.Waiting:
                    this.ErrorMessage = "Audio file waiting for analysis";
                    break;
            }
        }

        public void Rewind()
        {
            // Steps back one second, clamping at the start of the track.
            if (this.Position - SeekInterval >= TimeSpan.Zero)
                this.Seek(this.Position - SeekInterval);
            else
                this.Seek(0);
        }

        public void FastForward()
        {
            // Steps forward one second, clamping at the duration.
            if (this.Position + SeekInterval <= this.Duration)
                this.Seek(this.Position + SeekInterval);
            else
                this.Seek(this.Duration);
        }

        public override void Unload()
        {
            base.Unload();
            // Set after the base unload so listeners see the Removed status with the deck already
            // empty.
            this.AnalysisStatus = QueuedSongStatus.Removed;
        }

        public void NotifyPlayRequested()
        {
            // Raises MediaState without a change, which makes FlowAudioPlayer check for end of
            // file.
            this.RaisePropertyChanged(() => this.MediaState);
        }
    }
}
