/*
 * The text tags of one audio file as the program reads, cleans and writes them, plus its pictures
 * and the proprietary key frame. The text fields can also be reached by their AudioFileTagNames
 * name. A new instance is empty.
 */
using System;
using System.Collections.Generic;
using TagLib;

namespace IxleLia.Audio.Tagging
{
    public class AudioFileTags
    {
        public string Artist { get; set; }
        public string Title { get; set; }
        public string Comments { get; set; }
        public string Genre { get; set; }
        public string Album { get; set; }
        public string Grouping { get; set; }
        public int? Year { get; set; }
        public IList<IPicture> Pictures { get; set; } = new List<IPicture>();
        public KeyFrameContents Key { get; set; }

        /// <summary>
        /// A text field by its AudioFileTagNames name; Year reads and takes its number as text.
        /// </summary>
        public string this[string tagName]
        {
            get
            {
                if (tagName == AudioFileTagNames.Artist) return Artist;
                if (tagName == AudioFileTagNames.Title) return Title;
                if (tagName == AudioFileTagNames.Comments) return Comments;
                if (tagName == AudioFileTagNames.Genre) return Genre;
                if (tagName == AudioFileTagNames.Album) return Album;
                if (tagName == AudioFileTagNames.Grouping) return Grouping;
                if (tagName == AudioFileTagNames.Year) return Year?.ToString();
                if (tagName == AudioFileTagNames.Key) return Key?.Key;
                throw new ArgumentException("Unknown tag name: " + tagName, nameof(tagName));
            }
            set
            {
                if (tagName == AudioFileTagNames.Artist) Artist = value;
                else if (tagName == AudioFileTagNames.Title) Title = value;
                else if (tagName == AudioFileTagNames.Comments) Comments = value;
                else if (tagName == AudioFileTagNames.Genre) Genre = value;
                else if (tagName == AudioFileTagNames.Album) Album = value;
                else if (tagName == AudioFileTagNames.Grouping) Grouping = value;
                else if (tagName == AudioFileTagNames.Year) Year = int.TryParse(value, out var year) ? year : (int?)null;
                else if (tagName == AudioFileTagNames.Key) Key = value == null ? null : new KeyFrameContents { Key = value };
                else throw new ArgumentException("Unknown tag name: " + tagName, nameof(tagName));
            }
        }
    }
}
