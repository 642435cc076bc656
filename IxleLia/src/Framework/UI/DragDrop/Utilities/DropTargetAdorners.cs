/*
 * The kinds of drop marker a drop target can ask for: highlighting the target item, or a line at
 * the insert position.
 */
namespace IxleLia.Framework.UI.DragDrop.Utilities
{
    public enum DropTargetAdorners
    {
        Highlight,
        Insert
    }
}
