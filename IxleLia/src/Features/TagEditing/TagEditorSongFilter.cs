/*
 * Which songs the tag editor shows: a library, a collection (or a kind of collection such as
 * Recently Added), energy levels, and a search text that filters the loaded rows. Two filters
 * with the same values are equal, so choosing the same filter again doesn't re-query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxleLia.Data;
using IxleLia.UI.ViewModels;

namespace IxleLia.Features.TagEditing
{
    public class TagEditorSongFilter : IEquatable<TagEditorSongFilter>
    {
        public TagEditorSongFilter(LibraryTypes libraryType, Guid? collectionId, CollectionType? collectionType, string searchText, IList<int> energyLevels)
        {
            LibraryType = libraryType;
            CollectionId = collectionId;
            CollectionType = collectionType;
            SearchText = searchText;
            EnergyLevels = energyLevels;
        }

        public LibraryTypes LibraryType { get; set; }

        public Guid? CollectionId { get; set; }

        public CollectionType? CollectionType { get; set; }

        public string SearchText { get; set; }

        public IList<int> EnergyLevels { get; set; }

        public bool Equals(TagEditorSongFilter other)
        {
            if (ReferenceEquals(other, null))
                return false;

            return LibraryType == other.LibraryType
                   && CollectionId == other.CollectionId
                   && CollectionType == other.CollectionType
                   && string.Equals(SearchText, other.SearchText)
                   && (EnergyLevels ?? new int[0]).SequenceEqual(other.EnergyLevels ?? new int[0]);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TagEditorSongFilter);
        }

        public override int GetHashCode()
        {
            return LibraryType.GetHashCode() ^ CollectionId.GetHashCode() ^ CollectionType.GetHashCode();
        }

        public static bool operator ==(TagEditorSongFilter left, TagEditorSongFilter right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(TagEditorSongFilter left, TagEditorSongFilter right)
        {
            return !(left == right);
        }
    }
}
