using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.Services;
using System;
using System.Collections.Generic;
using System.IO;

namespace IxleLia.Audio.Pioneer
{
    /// <summary>
    /// Sends tag changes to the collection file through the XML writer, which queues them.
    /// </summary>
    public class PioneerLibraryService : IService, IPioneerUpdater
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IPioneerCollectionXmlFileReader _xmlFileService;
        private readonly IPioneerXmlFileWriter _xmlDocService;

        public bool ExcludeSongsBundledWithApp { get; set; } = true;

        public PioneerLibraryService(ISettingsProvider settingsProvider, IPioneerCollectionXmlFileReader xmlFileService, ISupportedFilesService supportedFilesService, IPioneerXmlFileWriter xmlDocService)
        {
            _settingsProvider = settingsProvider;
            _xmlFileService = xmlFileService;
            _xmlDocService = xmlDocService;
        }


        public int PendingUpdateCount
        {
            get { return _xmlDocService.PendingActionCount; }
        }

        public void UpdateEnergySegments( string songPath, IList<SongEnergySegment> energySegments, bool overwriteExistingCuePoints, bool deleteExistingCuePoints, bool hotCues, bool memoryCues)
        {
            _xmlDocService.SetCuePoints( songPath, energySegments, overwriteExistingCuePoints, deleteExistingCuePoints, hotCues, memoryCues);
        }

        public void UpdateComments(string songPath, string comments)
        {
            _xmlDocService.SetSongAttribute(songPath, "Comments", comments);
        }

        public void UpdateArtist(string songPath, string artistName)
        {
            _xmlDocService.SetSongAttribute(songPath, "Artist", artistName);
        }

        public void UpdateTitle(string songPath, string title)
        {
            _xmlDocService.SetSongAttribute(songPath, "Name", title);
        }

        public void UpdateKey(string songPath, CamelotKey key)
        {
            // Tonality is written in Open Key notation.
            string val = key.ToString(KeyFormat.OpenKeyNotation, true);
            _xmlDocService.SetSongAttribute(songPath, "Tonality", val);
        }


        public static string GetSongDirectoryInPioneerFormat(string songPath)
        {
            // GetDirectoryName returns null for a root path, which then becomes "/".
            string folderPath = Path.GetDirectoryName(songPath);
            if (folderPath != null)
            {
                // remember folder path needs to end in /
                folderPath = folderPath.Replace(@"\", "/") + "/";
            }
            else
            {
                folderPath = "/";
            }

            string fullPath = "file://localhost" + "/" + folderPath;
            return fullPath;
        }

        #region Synchronization

        private static readonly object syncLock = new object();

        #endregion
    }
}
