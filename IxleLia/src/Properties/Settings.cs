/*
 * The program's settings (what a Settings.settings designer file would generate). User-scoped
 * values are stored per user in user.config, section userSettings/IxleLia.Properties.Settings;
 * application-scoped values, among them every server address, come from IxleLia.exe.config
 * (app.config) and point at 127.0.0.1 unless a build sets them.
 */
using System.Configuration;

namespace IxleLia.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the new instance so that its indexer can be used from several threads
        /// at once. The wrapper is built once, when the class is first used, and every caller of
        /// Default shares that single object.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Setters only change the values held in memory by this shared instance. They reach
        /// user.config only when Save is called on Default, so anything set and not saved is lost
        /// when the program exits.
        /// </summary>
        public static Settings Default => defaultInstance;

        /// <summary>
        /// User-scoped, so each Windows user keeps a separate value. A user.config without this
        /// entry reads the empty default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string VIPCode
        {
            // Each accessor passes its own property name to the indexer, which looks the setting
            // up by that name. Renaming the property without changing the string, or the reverse,
            // breaks the lookup at run time rather than at compile time.
            get => (string)this["VIPCode"];
            // Assigning through the indexer first raises SettingChanging, which a handler can
            // cancel, and then PropertyChanged. Bindings to Default therefore see a new value as
            // soon as it is set, before any Save.
            set => this["VIPCode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string UserEmail
        {
            get => (string)this["UserEmail"];
            set => this["UserEmail"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string AnalyticsId
        {
            get => (string)this["AnalyticsId"];
            set => this["AnalyticsId"] = value;
        }

        /// <summary>
        /// The default is the string "False", turned into a bool by the type's converter. Until a
        /// value is saved, EliteMode reads false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EliteMode
        {
            get => (bool)this["EliteMode"];
            set => this["EliteMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ElitePanelDismissed
        {
            get => (bool)this["ElitePanelDismissed"];
            set => this["ElitePanelDismissed"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("Light")]
        public string UserThemeSetting
        {
            get => (string)this["UserThemeSetting"];
            set => this["UserThemeSetting"] = value;
        }

        /// <summary>
        /// Enum defaults are stored as member names and parsed back by name. The string "Camelot"
        /// must stay equal to a member of KeyFormat, or the default can no longer be read.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Camelot")]
        public global::IxleLia.Data.KeyFormat KeySummaryFormat
        {
            // The cast unboxes whatever the store holds for this name. It only succeeds while that
            // value really is a KeyFormat.
            get => (global::IxleLia.Data.KeyFormat)this["KeySummaryFormat"];
            set => this["KeySummaryFormat"] = value;
        }

        /// <summary>
        /// Parsed by name like KeySummaryFormat, so "None" must remain a member of
        /// ReferenceKeyFormat.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("None")]
        public global::IxleLia.Data.ReferenceKeyFormat ReferenceKeySummaryFormat
        {
            get => (global::IxleLia.Data.ReferenceKeyFormat)this["ReferenceKeySummaryFormat"];
            set => this["ReferenceKeySummaryFormat"] = value;
        }

        /// <summary>
        /// "Key" is parsed as a member name of TagDataMode; renaming that member breaks this
        /// default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Key")]
        public global::IxleLia.Services.TagDataMode TagDataMode
        {
            get => (global::IxleLia.Services.TagDataMode)this["TagDataMode"];
            set => this["TagDataMode"] = value;
        }

        /// <summary>
        /// "BeforeComments" must stay a member name of TagFormat for the same reason.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("BeforeComments")]
        public global::IxleLia.Services.TagFormat TagFormat
        {
            get => (global::IxleLia.Services.TagFormat)this["TagFormat"];
            set => this["TagFormat"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TagOutputOptions
        {
            get => (string)this["TagOutputOptions"];
            set => this["TagOutputOptions"] = value;
        }

        /// <summary>
        /// UpdateInitialKeyTag and UpdateTempoTag both default to true, while KeepExistingTempo
        /// below defaults to false. All three are separate entries, and none of these accessors
        /// ties one to another.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpdateInitialKeyTag
        {
            get => (bool)this["UpdateInitialKeyTag"];
            set => this["UpdateInitialKeyTag"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpdateTempoTag
        {
            get => (bool)this["UpdateTempoTag"];
            set => this["UpdateTempoTag"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool KeepExistingTempo
        {
            get => (bool)this["KeepExistingTempo"];
            set => this["KeepExistingTempo"] = value;
        }

        /// <summary>
        /// WriteEnergyInGroupingField and WriteEnergyToCustomTag are two independent flags, both
        /// false by default. Either, both or neither can be set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WriteEnergyInGroupingField
        {
            get => (bool)this["WriteEnergyInGroupingField"];
            set => this["WriteEnergyInGroupingField"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WriteEnergyToCustomTag
        {
            get => (bool)this["WriteEnergyToCustomTag"];
            set => this["WriteEnergyToCustomTag"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RenameAfterProcessing
        {
            get => (bool)this["RenameAfterProcessing"];
            set => this["RenameAfterProcessing"] = value;
        }

        /// <summary>
        /// "Name_Key" is read back as a FileNameFormat member name, so the underscore must match
        /// the member exactly.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("Name_Key")]
        public global::IxleLia.Services.FileNameFormat FileNameFormat
        {
            get => (global::IxleLia.Services.FileNameFormat)this["FileNameFormat"];
            set => this["FileNameFormat"] = value;
        }

        /// <summary>
        /// The four Browse flags below default to true and are stored as separate entries.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool BrowseTempo
        {
            get => (bool)this["BrowseTempo"];
            set => this["BrowseTempo"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool BrowseDateAdded
        {
            get => (bool)this["BrowseDateAdded"];
            set => this["BrowseDateAdded"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool BrowseArtist
        {
            get => (bool)this["BrowseArtist"];
            set => this["BrowseArtist"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool BrowseEnergy
        {
            get => (bool)this["BrowseEnergy"];
            set => this["BrowseEnergy"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool CheckAudioQuality
        {
            get => (bool)this["CheckAudioQuality"];
            set => this["CheckAudioQuality"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool AutoSave
        {
            get => (bool)this["AutoSave"];
            set => this["AutoSave"] = value;
        }

        /// <summary>
        /// The int default "0" is parsed by the int converter; a user.config without this entry
        /// reads 0.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int TempoPrecision
        {
            get => (int)this["TempoPrecision"];
            set => this["TempoPrecision"] = value;
        }

        /// <summary>
        /// RestrictTempo, off by default, is stored apart from its two bounds. The bounds keep
        /// their values while it is off.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RestrictTempo
        {
            get => (bool)this["RestrictTempo"];
            set => this["RestrictTempo"] = value;
        }

        /// <summary>
        /// RestrictTempoLow and RestrictTempoHigh default to 70 and 160 and are stored as two
        /// separate ints. Nothing in these accessors compares them, so keeping the low bound at or
        /// below the high one falls to the code that sets them.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("70")]
        public int RestrictTempoLow
        {
            get => (int)this["RestrictTempoLow"];
            set => this["RestrictTempoLow"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("160")]
        public int RestrictTempoHigh
        {
            get => (int)this["RestrictTempoHigh"];
            set => this["RestrictTempoHigh"] = value;
        }

        /// <summary>
        /// Doubles are written and parsed with the invariant culture, so the default "0.8" reads as
        /// 0.8 even where the user's decimal separator is a comma.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.8")]
        public double DefaultVolume
        {
            get => (double)this["DefaultVolume"];
            set => this["DefaultVolume"] = value;
        }

        /// <summary>
        /// Stored apart from DefaultVolume; both start at 0.8, and changing one leaves the other
        /// alone.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0.8")]
        public double DefaultPianoVolume
        {
            get => (double)this["DefaultPianoVolume"];
            set => this["DefaultPianoVolume"] = value;
        }

        /// <summary>
        /// Defaults to an empty string, not null, so a user who never chose a value reads an empty
        /// string.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string DefaultPianoMode
        {
            get => (string)this["DefaultPianoMode"];
            set => this["DefaultPianoMode"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowSupportTab
        {
            get => (bool)this["ShowSupportTab"];
            set => this["ShowSupportTab"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool LogOutgoingAnalysisRequests
        {
            get => (bool)this["LogOutgoingAnalysisRequests"];
            set => this["LogOutgoingAnalysisRequests"] = value;
        }

        /// <summary>
        /// The int default "30" is parsed by the int converter, giving 30 until another value is
        /// saved.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("30")]
        public int SongSegmentLength
        {
            get => (int)this["SongSegmentLength"];
            set => this["SongSegmentLength"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PlaybackOffset
        {
            get => (bool)this["PlaybackOffset"];
            set => this["PlaybackOffset"] = value;
        }

        /// <summary>
        /// CacheWaveImage defaults to true; the flags after it default as their attributes show.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool CacheWaveImage
        {
            get => (bool)this["CacheWaveImage"];
            set => this["CacheWaveImage"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PlaySongsImmediately
        {
            get => (bool)this["PlaySongsImmediately"];
            set => this["PlaySongsImmediately"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowDetectedKeys
        {
            get => (bool)this["ShowDetectedKeys"];
            set => this["ShowDetectedKeys"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowDetectedEnergyLevels
        {
            get => (bool)this["ShowDetectedEnergyLevels"];
            set => this["ShowDetectedEnergyLevels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ShowPerSegmentEnergyLevels
        {
            get => (bool)this["ShowPerSegmentEnergyLevels"];
            set => this["ShowPerSegmentEnergyLevels"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool TryIntelligentConnectFirst
        {
            get => (bool)this["TryIntelligentConnectFirst"];
            set => this["TryIntelligentConnectFirst"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool EnableMidiControl
        {
            get => (bool)this["EnableMidiControl"];
            set => this["EnableMidiControl"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EnableAllITunesPlaylistsImport
        {
            get => (bool)this["EnableAllITunesPlaylistsImport"];
            set => this["EnableAllITunesPlaylistsImport"] = value;
        }

        /// <summary>
        /// The three export targets are independent flags, all false by default. The two cue flags
        /// that follow default to true and are stored whether or not ExportToPioneer is set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportToSerato
        {
            get => (bool)this["ExportToSerato"];
            set => this["ExportToSerato"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportToTraktor
        {
            get => (bool)this["ExportToTraktor"];
            set => this["ExportToTraktor"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ExportToPioneer
        {
            get => (bool)this["ExportToPioneer"];
            set => this["ExportToPioneer"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ExportToPioneerHotCues
        {
            get => (bool)this["ExportToPioneerHotCues"];
            set => this["ExportToPioneerHotCues"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool ExportToPioneerMemoryCues
        {
            get => (bool)this["ExportToPioneerMemoryCues"];
            set => this["ExportToPioneerMemoryCues"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool OverrideDetectedCuePoints
        {
            get => (bool)this["OverrideDetectedCuePoints"];
            set => this["OverrideDetectedCuePoints"] = value;
        }

        /// <summary>
        /// Both custom file locations default to an empty string rather than null.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TraktorCustomFileLocation
        {
            get => (string)this["TraktorCustomFileLocation"];
            set => this["TraktorCustomFileLocation"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string PioneerCustomFileLocation
        {
            get => (string)this["PioneerCustomFileLocation"];
            set => this["PioneerCustomFileLocation"] = value;
        }

        /// <summary>
        /// Serialized as XML. The default holds 17 columns in display order, 9 of them visible:
        /// Cover Art, Artist, Title, Key, Tempo, Energy, DateAdded, Status and File. Only Artist,
        /// Title and Key have CanBeHidden set to false.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        [DefaultSettingValue("<ArrayOfSongColumn><SongColumn><Name>Cover Art</Name><Width>40</Width><IsVisible>true</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Artist</Name><Width>180</Width><IsVisible>true</IsVisible><CanBeHidden>false</CanBeHidden></SongColumn><SongColumn><Name>Title</Name><Width>220</Width><IsVisible>true</IsVisible><CanBeHidden>false</CanBeHidden></SongColumn><SongColumn><Name>Key</Name><Width>60</Width><IsVisible>true</IsVisible><CanBeHidden>false</CanBeHidden></SongColumn><SongColumn><Name>Reference Key</Name><Width>100</Width><IsVisible>false</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Tempo</Name><Width>60</Width><IsVisible>true</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Energy</Name><Width>60</Width><IsVisible>true</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>CuePoints</Name><Width>70</Width><IsVisible>false</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>ClippedPeaks</Name><Width>80</Width><IsVisible>false</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Volume</Name><Width>70</Width><IsVisible>false</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Genre</Name><Width>100</Width><IsVisible>false</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Album</Name><Width>150</Width><IsVisible>false</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Grouping</Name><Width>100</Width><IsVisible>false</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Year</Name><Width>50</Width><IsVisible>false</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>DateAdded</Name><Width>120</Width><IsVisible>true</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>Status</Name><Width>80</Width><IsVisible>true</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn><SongColumn><Name>File</Name><Width>250</Width><IsVisible>true</IsVisible><CanBeHidden>true</CanBeHidden></SongColumn></ArrayOfSongColumn>")]
        public global::IxleLia.UI.ViewModels.SongColumn[] SongColumnSettings
        {
            get => (global::IxleLia.UI.ViewModels.SongColumn[])this["SongColumnSettings"];
            set => this["SongColumnSettings"] = value;
        }

        /// <summary>
        /// No default value is given. A reference-type setting without one reads null until a value
        /// has been stored, so readers must allow for null.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public global::IxleLia.UI.ViewModels.SongColumn[] EditTagColumnSettings
        {
            get => (global::IxleLia.UI.ViewModels.SongColumn[])this["EditTagColumnSettings"];
            set => this["EditTagColumnSettings"] = value;
        }

        /// <summary>
        /// A plain string with an empty default; nothing in these accessors gives its content a
        /// format.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LatestAlgorithmVersion
        {
            get => (string)this["LatestAlgorithmVersion"];
            set => this["LatestAlgorithmVersion"] = value;
        }

        /// <summary>
        /// LastFileInPlayer and LastSongIdInPlayer are saved as two separate entries. Nothing here
        /// keeps them in step, so whatever sets one must also set the other.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastFileInPlayer
        {
            get => (string)this["LastFileInPlayer"];
            set => this["LastFileInPlayer"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid LastSongIdInPlayer
        {
            get => (global::System.Guid)this["LastSongIdInPlayer"];
            set => this["LastSongIdInPlayer"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool CueDevMode
        {
            get => (bool)this["CueDevMode"];
            set => this["CueDevMode"] = value;
        }

        /// <summary>
        /// PromptForMigration and MigrateFromPreviousLanravanDB are separate flags, both false by
        /// default.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool PromptForMigration
        {
            get => (bool)this["PromptForMigration"];
            set => this["PromptForMigration"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool MigrateFromPreviousLanravanDB
        {
            get => (bool)this["MigrateFromPreviousLanravanDB"];
            set => this["MigrateFromPreviousLanravanDB"] = value;
        }

        /// <summary>
        /// The default is true, so any user.config that lacks this entry, a newly created one
        /// included, reads true. It stays true until code sets it to false and calls Save.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SettingsUpgradeRequired
        {
            get => (bool)this["SettingsUpgradeRequired"];
            set => this["SettingsUpgradeRequired"] = value;
        }

        /// <summary>
        /// Application-scoped settings have getters only. ApplicationSettingsBase never writes them
        /// to user.config, so each value comes from IxleLia.exe.config, or from the default here
        /// when the config leaves it out.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("Production")]
        public string BuildEnvironment => (string)this["BuildEnvironment"];

        /// <summary>
        /// ShowFeedbackPane defaults to true and, being application-scoped, can only be changed in
        /// the exe config, not per user.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("True")]
        public bool ShowFeedbackPane => (bool)this["ShowFeedbackPane"];

        /// <summary>
        /// The service addresses from here on are all read-only. Pointing the program at another
        /// server means editing the exe config; these defaults are used only when the config gives
        /// no value.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://127.0.0.1")]
        public string OnlineServicesBaseUrl => (string)this["OnlineServicesBaseUrl"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://127.0.0.1/Services/Analysis")]
        public string AnalysisServiceUrl => (string)this["AnalysisServiceUrl"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://127.0.0.1/api/feedback")]
        public string FeedbackServiceUrl => (string)this["FeedbackServiceUrl"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://127.0.0.1/")]
        public string NewsServerUrl => (string)this["NewsServerUrl"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://127.0.0.1/collect")]
        public string AnalyticsUrl => (string)this["AnalyticsUrl"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://127.0.0.1/api/update")]
        public string UpdateCheckUrl => (string)this["UpdateCheckUrl"];

        /// <summary>
        /// Defaults to an empty string and, like the addresses, is read only from the exe config.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string SentryDsn => (string)this["SentryDsn"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://127.0.0.1/platinumnotes")]
        public string PlatinumNotesUrl => (string)this["PlatinumNotesUrl"];

        /// <summary>
        /// BuyIxleLiaUrl and UpgradeIxleLiaUrl are read-only application settings too, so a user
        /// cannot change them through Save.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("https://vendor.example/buy")]
        public string BuyIxleLiaUrl => (string)this["BuyIxleLiaUrl"];

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://vendor.example/lanravan10upgrade")]
        public string UpgradeIxleLiaUrl => (string)this["UpgradeIxleLiaUrl"];
    }
}
