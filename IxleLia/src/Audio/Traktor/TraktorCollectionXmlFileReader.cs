using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using IxleLia.Audio.Pioneer;
using IxleLia.Domain;
using IxleLia.Services;

namespace IxleLia.Audio.Traktor
{
    /// <summary>
    /// Finds the Traktor collection file, builds the temp and backup paths next to it, and streams
    /// its tracks and playlists. A location is written "VOLUME" + "DIR" + "FILE", with "/:" between
    /// folders (e.g. C: + /:Music/:House/: + a.mp3); a file path is that text with "/:" turned
    /// into "\".
    /// </summary>
    class TraktorCollectionXmlFileReader : ITraktorCollectionXmlFileReader, IService
    {
        private const string CollectionFileName = "collection.nml";

        // Demo tracks are installed below the maker's own folder.
        private static readonly string[] BundledTrackFolders = { "/:Native Instruments/:" };

        private const int ChunkSize = 100;

        private readonly ISettingsProvider _settingsProvider;

        public TraktorCollectionXmlFileReader(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public bool TryGetXmlFilePath(out string filePath)
        {
            // A custom location from settings, used only if the file exists, wins over the
            // default location.
            var customFilePath = _settingsProvider.TraktorCustomFileLocation;
            if (!string.IsNullOrWhiteSpace(customFilePath) && File.Exists(customFilePath))
            {
                filePath = customFilePath;
                return true;
            }

            filePath = GetDefaultFilePath();
            return filePath != null;
        }

        public bool TrySetXmlFilePath(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return false;

            _settingsProvider.TraktorCustomFileLocation = filePath;
            return true;
        }

        public bool TryCreateTempFilesForUpdating(out TempFilesForUpdating tempFiles)
        {
            var originalFound = TryGetXmlFilePath(out var originalFilePath);
            var directory = originalFound ? Path.GetDirectoryName(originalFilePath) : null;

            tempFiles = new TempFilesForUpdating
            {
                OriginalFilePath = originalFilePath,
                TempFilePath = directory == null ? null : Path.Combine(directory, "collection_temp.nml"),
                BackupFilePath = directory == null ? null : Path.Combine(directory, "collection_backup.nml")
            };

            return originalFound;
        }

        public Task<XDocument> ReadXmlFileToEndAsync()
        {
            return Task.Run(() =>
            {
                if (!TryGetXmlFilePath(out var filePath))
                    throw new FileNotFoundException("The Traktor collection file wasn't found.");

                return XDocument.Load(filePath);
            });
        }

        /// <summary>
        /// Every playlist under PLAYLISTS, folders included, by its UUID (or its name when it has
        /// none). chunkRead gets the number of entries read, one chunk at a time.
        /// </summary>
        public IEnumerable<ThirdPartyCollection> StreamPlaylists(Action<int> chunkRead = null)
        {
            var entriesRead = 0;
            foreach (var node in StreamElements("NODE", () =>
                     {
                         if (++entriesRead % ChunkSize == 0)
                             chunkRead?.Invoke(ChunkSize);
                     }))
            {
                var playlist = node.Element("PLAYLIST");
                if ((string)node.Attribute("TYPE") != "PLAYLIST" || playlist == null)
                    continue;

                var name = (string)node.Attribute("NAME");
                var uuid = (string)playlist.Attribute("UUID");

                yield return new ThirdPartyCollection
                {
                    Id = ConvertStringToGuid(string.IsNullOrEmpty(uuid) ? name : uuid),
                    Name = name,
                    Tracks = playlist.Elements("ENTRY").Elements("PRIMARYKEY")
                        .Select(k => (string)k.Attribute("KEY"))
                        .Where(k => !string.IsNullOrEmpty(k))
                        .Select(k => new Track { FilePath = ToFilePath(k), IsBundledWithApp = IsBundled(k) })
                        .ToList()
                };
            }

            chunkRead?.Invoke(entriesRead % ChunkSize);
        }

        public IEnumerable<Track> StreamAllTracks()
        {
            foreach (var entry in StreamElements("ENTRY", null))
            {
                var location = entry.Element("LOCATION");
                var file = (string)location?.Attribute("FILE");
                if (string.IsNullOrEmpty(file))
                    continue;

                var traktorPath = (string)location.Attribute("VOLUME") + (string)location.Attribute("DIR") + file;
                yield return new Track { FilePath = ToFilePath(traktorPath), IsBundledWithApp = IsBundled(traktorPath) };
            }
        }

        /// <summary>
        /// The whole elements of that name below COLLECTION (for ENTRY) or PLAYLISTS (for NODE),
        /// read one at a time so a large collection is never held whole. A NODE is read with the
        /// nodes below it, which are then returned as well.
        /// </summary>
        private IEnumerable<XElement> StreamElements(string elementName, Action onEntryRead)
        {
            if (!TryGetXmlFilePath(out var filePath))
                yield break;

            var section = elementName == "ENTRY" ? "COLLECTION" : "PLAYLISTS";

            using (var reader = XmlReader.Create(filePath, new XmlReaderSettings { IgnoreWhitespace = true, DtdProcessing = DtdProcessing.Ignore }))
            {
                if (!reader.ReadToFollowing(section))
                    yield break;

                var sectionDepth = reader.Depth;
                reader.Read();
                while (!reader.EOF && reader.Depth > sectionDepth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == elementName)
                    {
                        var element = (XElement)XNode.ReadFrom(reader);
                        if (onEntryRead != null)
                        {
                            foreach (var unused in element.DescendantsAndSelf("ENTRY"))
                                onEntryRead();
                        }

                        if (elementName == "NODE")
                        {
                            foreach (var node in element.DescendantsAndSelf("NODE"))
                                yield return node;
                        }
                        else
                        {
                            yield return element;
                        }
                    }
                    else
                    {
                        reader.Read();
                    }
                }
            }
        }

        private static string ToFilePath(string traktorPath)
        {
            return traktorPath.Replace("/:", "\\");
        }

        private static bool IsBundled(string traktorPath)
        {
            return BundledTrackFolders.Any(f => traktorPath.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static Guid ConvertStringToGuid(string inputString)
        {
            return new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(inputString ?? string.Empty)));
        }

        /// <summary>
        /// Traktor keeps its collection in Documents\Native Instruments\Traktor [version]; with
        /// several versions installed, the collection written last is the one in use.
        /// </summary>
        private static string GetDefaultFilePath()
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Native Instruments");
            if (!Directory.Exists(directory))
                return null;

            return Directory.GetDirectories(directory, "Traktor*")
                .Select(d => Path.Combine(d, CollectionFileName))
                .Where(File.Exists)
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault();
        }
    }
}
