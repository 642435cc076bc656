/*
 * One tag column offered for selection in the tag editor: its label, whether it is selected, and
 * the accessor that reads and writes that tag on a track.
 */
using IxleLia.Features.TagEditing;

namespace IxleLia.Framework.UI
{
    public class TagSelectorListItem : NotifyingObject
    {
        private bool _isSelected;

        public string Label { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(() => IsSelected, ref _isSelected, value); }
        }

        public TagAccessor TagAccessor { get; set; }
    }
}
