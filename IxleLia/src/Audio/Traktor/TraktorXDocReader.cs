using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IxleLia.Data;
using IxleLia.Services;

namespace IxleLia.Audio.Traktor
{
    /// <summary>
    /// Finds songs in a Traktor collection by file path: the song's folder in Traktor's form
    /// (see <see cref="TraktorLibraryService.GetSongDirectoryInTraktorFormat"/>) must equal the
    /// entry's LOCATION DIR and its file name the FILE, ignoring case as Windows paths do.
    /// </summary>
    class TraktorXDocReader : ITraktorXDocReader, IService
    {
        // TYPE of the CUE_V2 elements that mark the beat grid.
        private const string GridCueType = "4";

        public XElement GetSongElement(XDocument xDoc, string songPath)
        {
            if (songPath == null)
                return null;

            var directory = TraktorLibraryService.GetSongDirectoryInTraktorFormat(songPath);
            var fileName = Path.GetFileName(songPath);

            var collection = xDoc.Descendants("COLLECTION").FirstOrDefault();
            return collection?.Elements("ENTRY").FirstOrDefault(entry =>
            {
                var location = entry.Element("LOCATION");
                return location != null
                       && string.Equals((string)location.Attribute("DIR"), directory, StringComparison.OrdinalIgnoreCase)
                       && string.Equals((string)location.Attribute("FILE"), fileName, StringComparison.OrdinalIgnoreCase);
            });
        }

        public XElement GetSongChildElement(XDocument xDoc, string songPath, string childElementName)
        {
            return GetSongElement(xDoc, songPath)?.Element(childElementName);
        }

        public XElement GetSongInfoElement(XDocument xDoc, string songPath)
        {
            return GetSongChildElement(xDoc, songPath, "INFO");
        }

        /// <summary>
        /// Entries carry no id of their own that the library keeps, so songs are matched by file
        /// path.
        /// </summary>
        public IEnumerable<XElement> GetGridElements(XDocument xDoc, Song song)
        {
            var songElement = GetSongElement(xDoc, song?.File);
            return songElement == null ? Enumerable.Empty<XElement>() : new[] { songElement };
        }

        /// <summary>
        /// The grid markers' START values are in milliseconds.
        /// </summary>
        public IEnumerable<double> GetBeatGridTimes(XElement songElement)
        {
            if (songElement == null)
                return Enumerable.Empty<double>();

            return songElement.Elements("CUE_V2")
                .Where(e => (string)e.Attribute("TYPE") == GridCueType)
                .Select(e => ParseDouble((string)e.Attribute("START")))
                .Where(start => start.HasValue)
                .Select(start => start.Value / 1000)
                .OrderBy(t => t)
                .ToList();
        }

        public double? GetSongLength(XElement songElement)
        {
            var info = songElement?.Element("INFO");
            var length = ParseDouble((string)info?.Attribute("PLAYTIME_FLOAT")) ?? ParseDouble((string)info?.Attribute("PLAYTIME"));
            return length > 0 ? length : null;
        }

        public double? GetSongBPM(XElement songElement)
        {
            var bpm = ParseDouble((string)songElement?.Element("TEMPO")?.Attribute("BPM"));
            return bpm > 0 ? bpm : null;
        }

        private static double? ParseDouble(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : (double?)null;
        }
    }
}
