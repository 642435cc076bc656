using IxleLia.Audio;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxleLia.Services
{
	public enum ThirdPartyLibraryErrorTypes
	{
		General,
		/// <summary>
		/// FileToLarge is the member name as it stands, and renaming it breaks every reference.
		/// </summary>
		FileToLarge
	}

    /// <summary>
    /// Bindable settings surface. Save and Reload are separate, explicit calls.
    /// </summary>
    public interface ISettingsProvider : INotifyPropertyChanged
    {
        TagDataMode TagDataMode { get; set; }
        TagFormat TagFormat { get; set; }

        bool UpdateInitialKeyTag { get; set; }
        bool UpdateTempoTag { get; set; }
        bool KeepExistingTempo { get; set; }

        bool BrowseTempo { get; set; }
        bool BrowseDateAdded { get; set; }
        bool BrowseArtist { get; set; }

        IxleLia.Data.KeyFormat KeySummaryFormat { get; set; }
		IxleLia.Data.ReferenceKeyFormat ReferenceKeySummaryFormat { get; set; }

		bool RenameAfterProcessing { get; set; }
        FileNameFormat FileNameFormat { get; set; }
        bool CheckAudioQuality { get; set; }
        double DefaultVolume { get; set; }
        string UserEmail { get; set; }
        string VIPCode { get; set; }
        bool EliteMode { get; set; }
        int TempoPrecision { get; set; }
        bool AutoSave { get; set; }
        bool RestrictTempo { get; set; }
        /// <summary>
        /// RestrictTempoLow and RestrictTempoHigh form an int range that goes with RestrictTempo;
        /// keep Low at or below High.
        /// </summary>
        int RestrictTempoLow { get; set; }
        int RestrictTempoHigh { get; set; }
        bool ShowSupportTab { get; set; }
        bool LogOutgoingAnalysisRequests { get; set; }
        int SongSegmentLength { get; set; }
        bool PlaybackOffset { get; set; }
        bool CacheWaveImage { get; set; }
        bool PlaySongsImmediately { get; set; }
        bool ShowDetectedKeys { get; set; }
        bool ShowDetectedEnergyLevels { get; set; }
        bool TryIntelligentConnectFirst { get; set; }
        bool ShowPerSegmentEnergyLevels { get; set; }
        bool ElitePanelDismissed { get; set; }
        bool BrowseEnergy { get; set; }
        bool WriteEnergyInGroupingField { get; set; }
        bool WriteEnergyToCustomTag { get; set; }

		/// <summary>
		/// Read-only, like ShowFeedbackPane and OnlineServicesBaseUrl, so these cannot be changed
		/// through this interface.
		/// </summary>
		string PlatinumNotesUrl { get; }

		bool ShowFeedbackPane { get;  }

        /// <summary>
        /// A settable list, kept alongside TagDataMode and TagFormat.
        /// </summary>
        IList<Audio.TagValueSpecification> TagOutputOptions { get; set; }

        double DefaultPianoVolume { get; set; }
        string DefaultPianoMode { get; set; }

        bool ExportToSerato { get; set; }
        bool ExportToTraktor { get; set; }
        bool ExportToPioneer { get; set; }

        /// <summary>
        /// Whether to export hot cues when exporting to Pioneer.
        /// </summary>
        bool ExportToPioneerHotCues { get; set; }

        /// <summary>
        /// Whether to export memory cues when exporting to Pioneer.
        /// </summary>
        bool ExportToPioneerMemoryCues { get; set; }

        /// <summary>
        /// Whether to override cue points detected by Traktor's internal analysis
        /// with cue points from LANRAVAN's analysis when preserving cues.
        /// </summary>
        bool OverrideDetectedCuePoints { get; set; }
        string AnalyticsId { get; set; }
        string OnlineServicesBaseUrl { get; }
        /// <summary>
        /// Custom Traktor library (nml file) location.
        /// </summary>
        string TraktorCustomFileLocation { get; set; }

        /// <summary>
        /// Custom Pioneer library location (USB drive path).
        /// </summary>
        string PioneerCustomFileLocation { get; set; }

        /// <summary>
        /// Column settings are arrays; SetSongColumnVisibility and the width setters address
        /// columns by name.
        /// </summary>
        UI.ViewModels.SongColumn[] SongColumnSettings { get; set; }
        UI.ViewModels.SongColumn[] EditTagColumnSettings { get; set; }
        IxleLia.Analysis5.Contracts.AlgorithmVersionsResult LatestAlgorithmVersion { get; set; }
        void SetSongColumnVisibility(string name, bool isVisible);
        void SetSongColumnWidth(string name, double width);
        void SetEditTagColumnWidth(string name, double width);
        void Save();
        void Reload();
        string LastFileInPlayer { get; set; }
        /// <summary>
        /// Kept together with LastFileInPlayer to identify the last song in the player.
        /// </summary>
        System.Guid LastSongIdInPlayer { get; set; }
        bool CueDevMode { get; set; }
    }
}
