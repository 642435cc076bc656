/*
 * The plain values behind one row of the tag editor: the file and the tags read from it.
 * EditableTrackTagsModel wraps it with change notification and keeps a copy as its snapshot.
 */
namespace IxleLia.Features.TagEditing
{
    public class TrackTagsDTO
    {
        public string FileName { get; set; }
        public bool TagsLoaded { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Title { get; set; }
        public string Genre { get; set; }
        public string Grouping { get; set; }
        public int? Year { get; set; }
        public string Key { get; set; }
        public int? Energy { get; set; }
        public int? Tempo { get; set; }
        public string Comments { get; set; }
        public string Comments2 { get; set; }
        public bool HasID3v1 { get; set; }
        public bool HasID3v2 { get; set; }
        public bool HasSerato { get; set; }
    }
}
