/*
 * The program's ISettingsProvider: every property reads and writes Properties.Settings.Default, so
 * code that reads Settings.Default directly (licensing, news feed) sees the same values. Changes
 * are raised as PropertyChanged with the setting's name; Save and Reload are explicit. Values that
 * the settings file cannot hold as plain text (tag output options, algorithm versions) are kept
 * there as JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IxleLia.Analysis5.Contracts;
using IxleLia.Audio;
using IxleLia.Data;
using IxleLia.Properties;
using IxleLia.UI.ViewModels;
using Newtonsoft.Json;

namespace IxleLia.Services
{
    /// <summary>
    /// Holds no setting values of its own: every member reads or writes Settings.Default when
    /// called, so a Reload or a direct write to Settings.Default shows up on the next read. Unlike
    /// the services beside it, it does not carry IService.
    /// </summary>
    public class SettingsProvider : ISettingsProvider
    {
        /// <summary>
        /// These equal the names PropertyChanged carries for those two settings, because the
        /// forwarded event uses the setting's name and the properties here share it; nameof keeps
        /// them in step if a property is renamed.
        /// </summary>
        public static readonly string EliteModePropertyName = nameof(EliteMode);
        public static readonly string VIPCodePropertyName = nameof(VIPCode);

        /// <summary>
        /// TypeNameHandling.Auto writes a $type entry when an object's runtime type differs from
        /// the declared one, so derived TagValueSpecification items come back as their own types;
        /// the getter and setter of TagOutputOptions must both use it.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// One instance for the whole process; the field only saves repeating the static name.
        /// </summary>
        private readonly Settings _settings = Settings.Default;

        public event PropertyChangedEventHandler PropertyChanged;

        public SettingsProvider()
        {
            // Forwards every settings change with this provider as sender and the original
            // arguments, so PropertyName is the setting's name. The handler is never detached, so
            // Settings.Default holds this provider for as long as it lives.
            _settings.PropertyChanged += (sender, e) => PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// From here on most properties are plain pass-throughs: they keep no copy, do no check or
        /// conversion and raise no event of their own, so listeners hear of a change only through
        /// the forwarded settings event.
        /// </summary>
        public TagDataMode TagDataMode { get => _settings.TagDataMode; set => _settings.TagDataMode = value; }
        public TagFormat TagFormat { get => _settings.TagFormat; set => _settings.TagFormat = value; }
        public bool UpdateInitialKeyTag { get => _settings.UpdateInitialKeyTag; set => _settings.UpdateInitialKeyTag = value; }
        public bool UpdateTempoTag { get => _settings.UpdateTempoTag; set => _settings.UpdateTempoTag = value; }
        public bool KeepExistingTempo { get => _settings.KeepExistingTempo; set => _settings.KeepExistingTempo = value; }
        public bool BrowseTempo { get => _settings.BrowseTempo; set => _settings.BrowseTempo = value; }
        public bool BrowseDateAdded { get => _settings.BrowseDateAdded; set => _settings.BrowseDateAdded = value; }
        public bool BrowseArtist { get => _settings.BrowseArtist; set => _settings.BrowseArtist = value; }
        public KeyFormat KeySummaryFormat { get => _settings.KeySummaryFormat; set => _settings.KeySummaryFormat = value; }
        public ReferenceKeyFormat ReferenceKeySummaryFormat { get => _settings.ReferenceKeySummaryFormat; set => _settings.ReferenceKeySummaryFormat = value; }
        public bool RenameAfterProcessing { get => _settings.RenameAfterProcessing; set => _settings.RenameAfterProcessing = value; }
        public FileNameFormat FileNameFormat { get => _settings.FileNameFormat; set => _settings.FileNameFormat = value; }
        public bool CheckAudioQuality { get => _settings.CheckAudioQuality; set => _settings.CheckAudioQuality = value; }
        public double DefaultVolume { get => _settings.DefaultVolume; set => _settings.DefaultVolume = value; }
        public string UserEmail { get => _settings.UserEmail; set => _settings.UserEmail = value; }
        public string VIPCode { get => _settings.VIPCode; set => _settings.VIPCode = value; }
        public bool EliteMode { get => _settings.EliteMode; set => _settings.EliteMode = value; }
        public int TempoPrecision { get => _settings.TempoPrecision; set => _settings.TempoPrecision = value; }
        public bool AutoSave { get => _settings.AutoSave; set => _settings.AutoSave = value; }
        public bool RestrictTempo { get => _settings.RestrictTempo; set => _settings.RestrictTempo = value; }
        public int RestrictTempoLow { get => _settings.RestrictTempoLow; set => _settings.RestrictTempoLow = value; }
        public int RestrictTempoHigh { get => _settings.RestrictTempoHigh; set => _settings.RestrictTempoHigh = value; }
        public bool ShowSupportTab { get => _settings.ShowSupportTab; set => _settings.ShowSupportTab = value; }
        public bool LogOutgoingAnalysisRequests { get => _settings.LogOutgoingAnalysisRequests; set => _settings.LogOutgoingAnalysisRequests = value; }
        public int SongSegmentLength { get => _settings.SongSegmentLength; set => _settings.SongSegmentLength = value; }
        public bool PlaybackOffset { get => _settings.PlaybackOffset; set => _settings.PlaybackOffset = value; }
        public bool CacheWaveImage { get => _settings.CacheWaveImage; set => _settings.CacheWaveImage = value; }
        public bool PlaySongsImmediately { get => _settings.PlaySongsImmediately; set => _settings.PlaySongsImmediately = value; }
        public bool ShowDetectedKeys { get => _settings.ShowDetectedKeys; set => _settings.ShowDetectedKeys = value; }
        public bool ShowDetectedEnergyLevels { get => _settings.ShowDetectedEnergyLevels; set => _settings.ShowDetectedEnergyLevels = value; }
        public bool TryIntelligentConnectFirst { get => _settings.TryIntelligentConnectFirst; set => _settings.TryIntelligentConnectFirst = value; }
        public bool ShowPerSegmentEnergyLevels { get => _settings.ShowPerSegmentEnergyLevels; set => _settings.ShowPerSegmentEnergyLevels = value; }
        public bool ElitePanelDismissed { get => _settings.ElitePanelDismissed; set => _settings.ElitePanelDismissed = value; }
        public bool BrowseEnergy { get => _settings.BrowseEnergy; set => _settings.BrowseEnergy = value; }
        public bool WriteEnergyInGroupingField { get => _settings.WriteEnergyInGroupingField; set => _settings.WriteEnergyInGroupingField = value; }
        public bool WriteEnergyToCustomTag { get => _settings.WriteEnergyToCustomTag; set => _settings.WriteEnergyToCustomTag = value; }
        /// <summary>
        /// No setter in this class; these change only through Settings.Default itself or a Reload.
        /// </summary>
        public string PlatinumNotesUrl => _settings.PlatinumNotesUrl;
        public bool ShowFeedbackPane => _settings.ShowFeedbackPane;

        /// <summary>
        /// Each read deserializes a new list, so editing the returned list changes nothing stored;
        /// the caller has to assign the list back through the setter.
        /// </summary>
        public IList<TagValueSpecification> TagOutputOptions
        {
            // A null or empty stored string reads as an empty list.
            get => string.IsNullOrEmpty(_settings.TagOutputOptions)
                ? new List<TagValueSpecification>()
                : JsonConvert.DeserializeObject<List<TagValueSpecification>>(_settings.TagOutputOptions, JsonSettings);
            // Assigning null stores the JSON text null, which the getter then reads back as a null
            // list rather than an empty one.
            set => _settings.TagOutputOptions = JsonConvert.SerializeObject(value, JsonSettings);
        }

        public double DefaultPianoVolume { get => _settings.DefaultPianoVolume; set => _settings.DefaultPianoVolume = value; }
        public string DefaultPianoMode { get => _settings.DefaultPianoMode; set => _settings.DefaultPianoMode = value; }
        public bool ExportToSerato { get => _settings.ExportToSerato; set => _settings.ExportToSerato = value; }
        public bool ExportToTraktor { get => _settings.ExportToTraktor; set => _settings.ExportToTraktor = value; }
        public bool ExportToPioneer { get => _settings.ExportToPioneer; set => _settings.ExportToPioneer = value; }
        public bool ExportToPioneerHotCues { get => _settings.ExportToPioneerHotCues; set => _settings.ExportToPioneerHotCues = value; }
        public bool ExportToPioneerMemoryCues { get => _settings.ExportToPioneerMemoryCues; set => _settings.ExportToPioneerMemoryCues = value; }
        public bool OverrideDetectedCuePoints { get => _settings.OverrideDetectedCuePoints; set => _settings.OverrideDetectedCuePoints = value; }
        public string AnalyticsId { get => _settings.AnalyticsId; set => _settings.AnalyticsId = value; }
        public string OnlineServicesBaseUrl => _settings.OnlineServicesBaseUrl;
        public string TraktorCustomFileLocation { get => _settings.TraktorCustomFileLocation; set => _settings.TraktorCustomFileLocation = value; }
        public string PioneerCustomFileLocation { get => _settings.PioneerCustomFileLocation; set => _settings.PioneerCustomFileLocation = value; }

        public SongColumn[] SongColumnSettings
        {
            // A missing array reads as an empty one, so UpdateColumn and other callers can
            // enumerate it without a null check.
            get => _settings.SongColumnSettings ?? new SongColumn[0];
            set => _settings.SongColumnSettings = value;
        }

        public SongColumn[] EditTagColumnSettings
        {
            get => _settings.EditTagColumnSettings ?? new SongColumn[0];
            set => _settings.EditTagColumnSettings = value;
        }

        /// <summary>
        /// Stored as JSON without JsonSettings, so no type names are written; null is kept as an
        /// empty string, which the getter turns back into null.
        /// </summary>
        public AlgorithmVersionsResult LatestAlgorithmVersion
        {
            get => string.IsNullOrEmpty(_settings.LatestAlgorithmVersion)
                ? null
                : JsonConvert.DeserializeObject<AlgorithmVersionsResult>(_settings.LatestAlgorithmVersion);
            set => _settings.LatestAlgorithmVersion = value == null ? string.Empty : JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// The three column setters each read the stored array, change one column through
        /// UpdateColumn and assign the result back, so a column that UpdateColumn appended is kept.
        /// </summary>
        public void SetSongColumnVisibility(string name, bool isVisible)
        {
            SongColumnSettings = UpdateColumn(SongColumnSettings, name, column => column.IsVisible = isVisible);
        }

        public void SetSongColumnWidth(string name, double width)
        {
            SongColumnSettings = UpdateColumn(SongColumnSettings, name, column => column.Width = width);
        }

        public void SetEditTagColumnWidth(string name, double width)
        {
            EditTagColumnSettings = UpdateColumn(EditTagColumnSettings, name, column => column.Width = width);
        }

        /// <summary>
        /// Changes the named column, adding it (visible, hideable) when the settings do not hold it
        /// yet, and returns the array to store.
        /// </summary>
        private static SongColumn[] UpdateColumn(SongColumn[] columns, string name, Action<SongColumn> change)
        {
            // String equality here is ordinal and case-sensitive, and if the array holds a name
            // twice only the first column is changed.
            var column = columns.FirstOrDefault(c => c.Name == name);
            if (column == null)
            {
                column = new SongColumn { Name = name, IsVisible = true, CanBeHidden = true };
                // Concat with ToArray builds a new, longer array, which is why the caller must
                // store the return value; e.g. three stored columns and an unknown name give four,
                // the new one last.
                columns = columns.Concat(new[] { column }).ToArray();
            }

            // The change goes to the column object itself, so for a column already present it
            // alters the element inside the array that was passed in.
            change(column);
            return columns;
        }

        public void Save()
        {
            // Writes the current in-memory values to the settings store.
            _settings.Save();
        }

        public void Reload()
        {
            // Rereads the values from the settings store, dropping any not yet saved; later reads
            // through this class see the reloaded values.
            _settings.Reload();
        }

        /// <summary>
        /// Pass-throughs like those above; as with them, a change reaches the settings store only
        /// through Save.
        /// </summary>
        public string LastFileInPlayer { get => _settings.LastFileInPlayer; set => _settings.LastFileInPlayer = value; }
        public Guid LastSongIdInPlayer { get => _settings.LastSongIdInPlayer; set => _settings.LastSongIdInPlayer = value; }
        public bool CueDevMode { get => _settings.CueDevMode; set => _settings.CueDevMode = value; }
    }
}
