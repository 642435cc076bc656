using IxleLia.Framework.Extensions;
using IxleLia.Services;
using System;
using System.IO;
using System.Xml;

namespace IxleLia.Audio.Pioneer
{
    /// <summary>
    /// Finds the rekordbox collection XML and builds the temp and backup paths next to it.
    /// </summary>
    class PioneerCollectionXmlFileReader : IPioneerCollectionXmlFileReader, IService
    {
        private readonly ISettingsProvider _settingsProvider;

        private readonly string[] BundledTrackArtist = new string[0];

        private string _cachedFilePath;

        public PioneerCollectionXmlFileReader(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public bool TryCreateTempFilesForUpdating(out TempFilesForUpdating tempFiles)
        {
            var originalFound = TryGetXmlFilePath(out var originalFilePath);
            var tempPathBuilt = TryCreateTempFilePath(out var tempFilePath);
            var backupPathBuilt = TryCreateBackupFilePath(out var backupFilePath);

            tempFiles = new TempFilesForUpdating()
            {
                OriginalFilePath = originalFilePath,
                TempFilePath = tempFilePath,
                BackupFilePath = backupFilePath
            };

            // The non-short-circuit & means every path is worked out even when one fails, so
            // tempFiles is always filled in.
            return originalFound & tempPathBuilt & backupPathBuilt;
        }

        public bool TryGetXmlFilePath(out string filePath)
        {
            // The first path found is cached for the life of the object; a later change to the
            // setting or a deleted file does not update it.
            if (_cachedFilePath != null)
            {
                filePath = _cachedFilePath;
                return true;
            }

            // A custom location from settings, used only if the file exists, wins over the default
            // locations.
            if (TryGetCustomFilePath(out var customFilePath))
            {
                _cachedFilePath = filePath = customFilePath;
                return true;
            }
            else if (TryGetDefaultFilePath(out var defaultFilePath))
            {
                _cachedFilePath = filePath = defaultFilePath;
                return true;
            }

            filePath = null;
            return false;
        }

        private bool TryCreateTempFilePath(out string tempFilePath)
        {
            return TryCreateFilePathWithDifferentFileName("rekordbox_temp.xml", out tempFilePath);
        }

        private bool TryCreateBackupFilePath(out string backupFilePath)
        {
            return TryCreateFilePathWithDifferentFileName("rekordbox_backup.xml", out backupFilePath);
        }

        private bool TryCreateFilePathWithDifferentFileName(string fileName, out string filePath)
        {
            if (!TryGetXmlFilePath(out var originalFilePath))
            {
                filePath = null;
                return false;
            }

            // The temp and backup files go in the same folder as the collection file and replace
            // any files with those names there.
            filePath = Path.Combine(Path.GetDirectoryName(originalFilePath), fileName);
            return true;
        }

        private bool TryGetCustomFilePath(out string path)
        {
            if (!string.IsNullOrWhiteSpace(_settingsProvider.PioneerCustomFileLocation) && File.Exists(_settingsProvider.PioneerCustomFileLocation))
            {
                path = _settingsProvider.PioneerCustomFileLocation;

                return true;
            }

            path = null;

            return false;
        }

        private bool TryGetDefaultFilePath(out string path)
        {
            path = null;

            // The rekordbox folder in the user's documents
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "rekordbox");
            path = Path.Combine(directory, "rekordbox.xml");

            if (Directory.Exists(directory) && File.Exists(path))
            {
                return true;
            }

            // The user's documents folder itself
            directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            path = Path.Combine(directory, "rekordbox.xml");

            if (Directory.Exists(directory) && File.Exists(path))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ThrowIfAttributeValueEmpty(string attributeValue, XmlReader reader)
        {
            if (string.IsNullOrEmpty(attributeValue))
                reader.ThrowRequiredValueException();
        }

        private string GetLibraryPath()
        {
            if (!TryGetXmlFilePath(out var path))
            {
                throw new FileNotFoundException("The Pioneer collection file wasn't found.");
            }

            return path;
        }
    }

    /// <summary>
    /// Paths for updating the collection through a temp file with a backup; any of them may be null
    /// if no collection file was found.
    /// </summary>
    public class TempFilesForUpdating
    {
        public string OriginalFilePath { get; set; }
        public string TempFilePath { get; set; }
        public string BackupFilePath { get; set; }
    }
}
