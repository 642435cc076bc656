using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Helpers;
using IxleLia.Properties;
using IxleLia.Services;

namespace IxleLia.Audio.ITunes
{
    /// <summary>
    /// Reads playlists and track locations from the XML library file in the user's My Music folder.
    /// </summary>
    public class ITunesLibraryService : ThirdPartyLibraryService
    {
        readonly ICollectionManager _collectionManager;

        public ITunesLibraryService(ISupportedFilesService supportedFileService, ICollectionManager collectionManager) : base(supportedFileService)
        {
            _collectionManager = collectionManager;

            string myMusic = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            _itunesXmlPath = Path.Combine(myMusic, "iTunes", "iTunes Music Library.xml");
        }
        /// <summary>
        ///	Returns all playlists in the iTunes Library file excluding iTunes DJ Playlist.
        /// </summary>
        /// <returns>Lists of playlists in iTunes native data format</returns>
        [Obsolete("This method was created for LANRAVAN 7, but is buggy. Use the ReadCollections method instead.")]
        public IList<ITunesPlaylist> GetPlaylists()
        {
            IList<ITunesPlaylist> playlists = new List<ITunesPlaylist>();

            // If the library file does not exist, an empty list is returned instead of throwing.
            if (IsAppInstalled())
            {
                playlists = LoadPlaylistsFromITunesDataFile();
            }

            return playlists;
        }

        /// <summary>
        ///	Returns all playlists in the iTunes Library file excluding iTunes DJ Playlist.
        /// </summary>
        /// <param name="file">iTunes Library file to load in XML format</param>
        /// <returns>Lists of playlists in iTunes native data format</returns>
        [Obsolete("This method was created for LANRAVAN 7, but is buggy. Use the ReadCollections method instead.")]
        public IList<ITunesPlaylist> GetPlaylistsFromFile(string file)
        {
            return LoadPlaylistsFromITunesDataFile(file);
        }

        [Obsolete("This method was created for LANRAVAN 7, but is buggy. Use the ReadCollections method instead.")]
        private IList<ITunesPlaylist> LoadPlaylistsFromITunesDataFile(string filePath = "")
        {
            // A null or empty path falls back to the default library file location.
            string originalPath = string.IsNullOrEmpty(filePath) ? _itunesXmlPath : filePath;

            using (var reader = new StreamReader(originalPath))
            using (var sanitizer = new XmlSanitizingStream(reader.BaseStream))
            {
                // Each playlist dict becomes an element whose children are its keys with spaces
                // removed, each holding the text of the node after it. A playlist's repeated
                // "Track ID" keys become repeated TrackID elements.
                var xElements = XDocument.Load(sanitizer).Descendants("plist").Elements("dict").Elements("array").Elements("dict")
                                         .Select(plist => new XElement("playlist", plist.Descendants("key")
                                                                                        .Select(key => new XElement(((string)key).Replace(" ", ""),
                                                                                                                    (string)(XElement)key.NextNode))));

                var playlists = new List<ITunesPlaylist>();
                if (Settings.Default.EnableAllITunesPlaylistsImport)
                    playlists = xElements.Where(pd => (pd.Element("DistinguishedKind") != null && pd.Element("DistinguishedKind").Value != "2" && pd.Element("DistinguishedKind") != null && pd.Element("DistinguishedKind").Value != "3" || pd.Element("DistinguishedKind") == null) && (pd.Element("Name") != null && pd.Element("Name").Value != "Library"))
                                 .Select(s => new ITunesPlaylist()
                                 {
                                     ITunesPlaylistId = int.Parse(s.Element("PlaylistID").Value),
                                     Name = s.Element("Name").Value,
                                     ItemsCount = s.Elements("TrackID").Count(),
                                     TrackIds = s.Elements("TrackID").Select(e => e == null || string.IsNullOrEmpty(e.Value) ? -1 : int.Parse(e.Value)),
                                     FilePath = originalPath,
                                 }).ToList();
                else
                    playlists = xElements.Where(pd => pd.Element("DistinguishedKind") == null
                                                 && (pd.Element("Name") != null && pd.Element("Name").Value != "Library"))
                                 .Select(s => new ITunesPlaylist()
                                          {
                                              ITunesPlaylistId = int.Parse(s.Element("PlaylistID").Value),
                                              Name = s.Element("Name").Value,
                                              ItemsCount = s.Elements("TrackID").Count(),
                                              TrackIds = s.Elements("TrackID").Select(e => e == null || string.IsNullOrEmpty(e.Value) ? -1 : int.Parse(e.Value)),
                                              FilePath = originalPath,
                                          }).ToList();

                return playlists;
            }
        }

        /// <summary>
        /// Maps track ID to its Location text, opening each distinct library file once for all
        /// playlists that came from it.
        /// </summary>
        public IDictionary<int, string> GetFilePathsForTracks(IEnumerable<ITunesPlaylist> playlists)
        {
            var result = new Dictionary<int, string>();

            var playlistsGroupedByFilePath =
                from p in playlists
                group p.TrackIds by p.FilePath into g
                select new
                       {
                           g.Key,
                           TrackIds = g.SelectMany(s => s).Distinct().ToList()
                       };

            foreach (var itunesFile in playlistsGroupedByFilePath)
            {
                using (var reader = new StreamReader(itunesFile.Key))
                using (var sanitizer = new XmlSanitizingStream(reader.BaseStream))
                {
                    // Track entries sit one dict level deeper than playlists, under the library's
                    // top-level tracks dict.
                    var listsFromITunesDataFile = XDocument.Load(sanitizer).Descendants("plist").Elements("dict").Elements("dict")
                                                                           .Elements("dict")
                                                                           .Select(song => new XElement("song",
                                                                               song.Descendants("key")
                                                                                   .Select(key => new XElement(
                                                                                       ((string)key).Replace(" ", ""),
                                                                                       (string)(XElement)key.NextNode))))
                                                                           .Where(
                                                                               song =>
                                                                               song != null && song.Element("TrackID") != null
                                                                               && song.Element("Location") != null &&
                                                                               itunesFile.TrackIds.Contains(int.Parse(song.Element("TrackID").Value)));

                    foreach (var song in listsFromITunesDataFile)
                    {
                        // Add throws if the same track ID appears twice across the files read.
                        result.Add(int.Parse(song.Element("TrackID").Value), song.Element("Location").Value);
                    }
                }
            }

            return result;
        }

        private Guid ConvertStringToGuid(string inputString)
        {
            // Encoding.Default is the machine's ANSI code page, so the same string can give a
            // different GUID on another system.
            return new Guid(MD5.Create().ComputeHash(Encoding.Default.GetBytes(inputString)));
        }

        /// <summary>
        /// The playlists of the library file, by their persistent id, then the root collection
        /// holding the tracks that are in no playlist. The library itself and iTunes' own lists
        /// (Music, Movies, Podcasts ...) are left out.
        /// </summary>
        protected override IEnumerable<ThirdPartyCollection> ReadCollections(Action<int> chunkRead = null)
        {
            XElement library;
            using (var reader = new StreamReader(_itunesXmlPath))
            using (var sanitizer = new XmlSanitizingStream(reader.BaseStream))
            {
                library = XDocument.Load(sanitizer).Descendants("plist").Elements("dict").First();
            }

            var libraryValues = ReadDict(library);

            var tracksById = new Dictionary<string, Track>();
            var tracksRead = 0;
            if (libraryValues.TryGetValue("Tracks", out var tracks))
            {
                foreach (var track in tracks.Elements("dict").Select(ReadDict))
                {
                    if (track.TryGetValue("Track ID", out var trackId) && track.TryGetValue("Location", out var location))
                        tracksById[trackId.Value] = new Track { FilePath = ToFilePath(location.Value) };

                    if (++tracksRead % 100 == 0)
                        chunkRead?.Invoke(100);
                }
            }

            var collections = new List<ThirdPartyCollection>();
            if (libraryValues.TryGetValue("Playlists", out var playlists))
            {
                foreach (var playlist in playlists.Elements("dict").Select(ReadDict))
                {
                    if (playlist.ContainsKey("Master") || playlist.ContainsKey("Distinguished Kind") || !playlist.TryGetValue("Name", out var name) || name.Value == "Library")
                        continue;

                    var id = playlist.TryGetValue("Playlist Persistent ID", out var persistentId) ? persistentId.Value : playlist["Playlist ID"].Value;
                    var items = playlist.TryGetValue("Playlist Items", out var playlistItems) ? playlistItems.Elements("dict").Select(ReadDict) : Enumerable.Empty<Dictionary<string, XElement>>();

                    collections.Add(new ThirdPartyCollection
                    {
                        Id = ConvertStringToGuid(id),
                        Name = name.Value,
                        Tracks = items.Where(i => i.ContainsKey("Track ID") && tracksById.ContainsKey(i["Track ID"].Value))
                            .Select(i => tracksById[i["Track ID"].Value]).Distinct().ToList()
                    });
                }
            }

            var tracksInPlaylists = collections.SelectMany(c => c.Tracks).ToHashSet();
            collections.Add(new ThirdPartyCollection
            {
                IsRootCollection = true,
                Id = _collectionManager.GetLibraryRootCollectionId(LibraryTypes.ITunes),
                Tracks = tracksById.Values.Where(t => !tracksInPlaylists.Contains(t)).ToList(),
                Name = "Root"
            });

            return collections;
        }

        /// <summary>
        /// A plist dict: each key element followed by its value element.
        /// </summary>
        private static Dictionary<string, XElement> ReadDict(XElement dict)
        {
            var values = new Dictionary<string, XElement>();
            foreach (var key in dict.Elements("key"))
            {
                if (key.NextNode is XElement value)
                    values[key.Value] = value;
            }

            return values;
        }

        /// <summary>
        /// file://localhost/C:/Music/a%20b.mp3 gives C:\Music\a b.mp3.
        /// </summary>
        private static string ToFilePath(string location)
        {
            return Uri.UnescapeDataString(location.Replace("file://localhost/", "").Replace("/", @"\"));
        }

        readonly string _itunesXmlPath;


        public override bool IsAppInstalled()
        {
            return File.Exists(_itunesXmlPath);
        }

        public override bool IsAppOpen()
        {
            foreach (var process in Process.GetProcesses())
            {
                // The match ignores case but requires the exact process name.
                if (process.ProcessName.ToLower() == "itunes")
                {
                    Tracing.TraceInformation("iTunes is open.");
                    return true;
                }
            }
            return false;

        }


        public override IEnumerable<string> WatchPaths
        {
            get
            {
                // Only the library file is watched, for changes.
                return new[]
                       {
                           _itunesXmlPath
                       };
            }
        }
    }
}
