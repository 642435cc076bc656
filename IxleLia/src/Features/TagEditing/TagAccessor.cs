/*
 * Reads and writes one tag of a track as text, so that the tag editor's replace, space clean-up
 * and file renaming can treat every selected tag column alike.
 */
using System;

namespace IxleLia.Features.TagEditing
{
    public class TagAccessor
    {
        public Func<EditableTrackTagsModel, string> Getter { get; set; }

        public Action<EditableTrackTagsModel, string> Setter { get; set; }
    }
}
