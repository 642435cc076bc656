using IxleLia.Domain;
using IxleLia.Framework.Extensions;
using IxleLia.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IxleLia.Audio.Pioneer
{
    class PioneerXDocReader : IPioneerXDocReader, IService
    {
        public IEnumerable<XElement> GetTempoElements(XElement songElement)
        {
            return songElement.Elements("TEMPO");
        }

        #region General Xml Reading

        public XElement GetSongChildElement(XDocument xDoc, string songPath, string childElementName)
        {
            var songElement = GetSongElement(xDoc, songPath);

            return songElement?.Element(childElementName);
        }

        public XElement GetSongElement(XDocument xDoc, string songPath)
        {
            string songFullPath = PioneerLibraryService.GetSongDirectoryInPioneerFormat(songPath);
            string filename = Path.GetFileName(songPath);
            songFullPath = songFullPath + filename;
            XElement collection = xDoc.Descendants("COLLECTION").FirstOrDefault();

            if (collection == null) 
                return null;

            // PERF: This is slow for big collections.
            return collection.Descendants("TRACK").FirstOrDefault(entry =>
            {
                var location = entry.Attribute("Location")?.Value;
                if (location == null)
                    return false;

                // "+" is turned into %2B before decoding so it stays a literal plus; the decoded
                // location must equal the built path exactly.
                location = location.Replace("+", "%2B");
                string locationDecoded = Uri.UnescapeDataString(location);

                return locationDecoded == songFullPath;
            });
        }

        /// <summary>
        /// Returns the track elements keyed by their decoded file location.
        /// </summary>
        public Dictionary<string, XElement> GetSongElements(XDocument xDoc)
        {
            XElement collection = xDoc.Descendants("COLLECTION").FirstOrDefault();

            if (collection == null)
                return null;

            var elements = collection.Descendants("TRACK");

            // Making a dictionary while handling duplicates with the same name.
            var songElements = new Dictionary<string, XElement>();
            foreach (var element in elements)
            {
                var location = element.Attribute("Location")?.Value;

                if (location != null)
                {
                    location = location.Replace("+", "%2B");
                    string locationDecoded = Uri.UnescapeDataString(location);

                    // With duplicate locations the first TRACK is kept.
                    if (!songElements.ContainsKey(locationDecoded))
                    {
                        songElements.Add(locationDecoded, element);
                    }
                }
            }

            return songElements;
        }
        #endregion

        /// <summary>
        /// A comma is read as a decimal point; AllowDecimalPoint rejects signs and exponents, so
        /// "-1" falls back to the default value.
        /// </summary>
        public static double StringToDouble(string value, double defaultValue)
        {
            if (!double.TryParse(value.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double
                 result))
                return defaultValue;

            return result;
        }

        #region Playlist methods

        public XElement GetPlaylist(XDocument xDoc, string name, bool createIfNotExist)
        {
            var playlist = FindPlaylist(xDoc, name);

            if (playlist != null)
            {
                return playlist;
            }

            // 2. CREATE NODE ENTRY

            // the first node under the playlists holds all playlists; the new playlist is added to it
            var nodeList = xDoc.Descendants("PLAYLISTS").FirstOrDefault();
            // Returns null when there is no PLAYLISTS element or root NODE to add to, even if
            // createIfNotExist is set.
            if (nodeList == null)
                return null;

            var nodeEntry = nodeList.Elements("NODE").FirstOrDefault();
            if (nodeEntry == null)
                return null;

            // create the playlist element
            XElement newEntry = new XElement("NODE");
            newEntry.SetAttributeValue("Name", name);
            // A new node starts empty, with Entries at "0".
            newEntry.SetAttributeValue("Type", "1");
            newEntry.SetAttributeValue("KeyType", "0");
            newEntry.SetAttributeValue("Entries", "0");
            // A playlist that is not found is only added when createIfNotExist is set.
            if (!createIfNotExist)
                return null;
            nodeEntry.Add(newEntry);

            return newEntry;
        }

        private XElement FindPlaylist(XDocument xDoc, string name)
        {
            // 1. FIND XML NODE

            var playlistFolderNode = xDoc.Descendants("PLAYLISTS").FirstOrDefault();
            if (playlistFolderNode == null)
                return null;

            var rootFolderNode = playlistFolderNode.Elements().FirstOrDefault(); // this is always the first playlist node in the file (containing all songs)

            if (rootFolderNode == null)
                return null;

            // Only direct children of the root node are searched, so playlists inside folders are
            // not found.
            return rootFolderNode.Elements().FirstOrDefault(entry =>
            {
                var entryName = entry.Attribute("Name")?.Value;

                if (entryName == null)
                    return false;

                return entryName == name;
            });
        }
        #endregion

        public IEnumerable<PioneerTempoEntry> GetBeatGridTimes(XElement songElement)
        {
            var tempoElements = GetTempoElements(songElement);

            try
            {
                // A missing attribute throws during ToList, and the whole grid then comes back as
                // null.
                var allMetrono = tempoElements.Select(ag => new PioneerTempoEntry
                {
                    StartTime = StringToDouble(ag.Attribute("Inizio").Value, 0),
                    Meter = ag.Attribute("Metro").Value,
                    Tempo = StringToDouble(ag.Attribute("Bpm").Value, 0),
                    BeatNumberInBar = (int)StringToDouble(ag.Attribute("Battito").Value, 0)
                }).OrderBy(t => t.StartTime);

                return allMetrono.ToList();
            } catch (Exception e)
            {
                Tracing.TraceHandledError("Error reading Pioneer tempo elements", e);
            }

            return null;
        }

        public double? GetSongLength(XElement songElement)
        {
            var totalTime = songElement.Attribute("TotalTime");

            if (totalTime == null)
            {
                return null;
            }

            var time = StringToDouble(totalTime.Value, -1);

            // A missing, unreadable or non-positive TotalTime gives null, which makes the caller
            // skip snapping.
            if (time <= 0)
            {
                return null;
            } else
            {
                return time;
            }
        }
    }
}
