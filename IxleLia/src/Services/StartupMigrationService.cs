/*
 * Carries the user's settings over from an earlier release at start-up. A minor release upgrades
 * the previous user.config of this same program (ApplicationSettingsBase.Upgrade); when there is
 * none, the settings of the previous major release (IxleLia 8) are read from its own user.config
 * and every setting that this version also has is copied. Either runs once: afterwards
 * SettingsUpgradeRequired is false. IsMigrationNecessary tells whether the previous major release
 * left a song database behind while this version has none yet.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using IxleLia.Data;
using IxleLia.Properties;

namespace IxleLia.Services
{
    public class StartupMigrationService : IStartupMigrationService
    {
        private readonly Settings _settings = Settings.Default;

        public bool TryMigrateSettingsFromPreviousMinorRelease()
        {
            if (!_settings.SettingsUpgradeRequired)
            {
                // Already migrated on an earlier start.
                return true;
            }

            // Copies the previous release's values, if there is one; that release had cleared the
            // flag on its own first start, so a cleared flag tells that it existed.
            _settings.Upgrade();
            bool hasPreviousRelease = !_settings.SettingsUpgradeRequired;

            _settings.SettingsUpgradeRequired = false;
            _settings.Save();
            return hasPreviousRelease;
        }

        public void TryMigrateSettingsFromPreviousMajorRelease()
        {
            var previousUserConfigPath = ApplicationPaths.FindPreviousLANRAVANUserConfigPath();
            if (previousUserConfigPath == null)
            {
                return;
            }

            var configFile = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap
            {
                ExeConfigFilename = ApplicationPaths.PreviousVersionAppConfigPath,
                LocalUserConfigFilename = previousUserConfigPath,
                RoamingUserConfigFilename = "user.config",
            }, ConfigurationUserLevel.PerUserRoamingAndLocal);

            var previousSettings = configFile.GetSection("userSettings/IxleLia.Properties.Settings") as ClientSettingsSection;
            if (previousSettings == null)
            {
                return;
            }

            foreach (SettingElement previousSetting in previousSettings.Settings)
            {
                var property = _settings.Properties[previousSetting.Name];
                if (property == null || previousSetting.SerializeAs != SettingsSerializeAs.String)
                {
                    continue;
                }

                try
                {
                    _settings[property.Name] = TypeDescriptor.GetConverter(property.PropertyType)
                        .ConvertFromInvariantString(previousSetting.Value.ValueXml.InnerText);
                }
                catch (Exception exception)
                {
                    // A value this version cannot read keeps its default.
                    Tracing.TraceHandledError(Tracing.EventCodes.Generic, $"Setting {previousSetting.Name} not migrated", exception);
                }
            }

            _settings.Save();
        }

        /// <summary>
        /// True when the previous major release's data folder holds a song database and this
        /// version has not created its own yet.
        /// </summary>
        public static bool IsMigrationNecessary()
        {
            return Directory.Exists(ApplicationPaths.PreviousVersionDataDirectory)
                && Directory.EnumerateFiles(ApplicationPaths.PreviousVersionDataDirectory, "*.sdf").Any()
                && !File.Exists(ApplicationPaths.LANRAVANDatabaseLocation);
        }
    }
}
