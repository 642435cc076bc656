namespace IxleLia.Framework.UI.DragDrop
{
    ///<summary> Interface that must be implemented by any
    /// drag model that supports dragging out of element
    ///</summary>
    public interface IDragSource
    {
        ///<summary> Signals that start drag should be initiated</summary>
        void StartDrag(IDragInfo dragInfo);

        ///<summary> Callback from the handler when the drop operation
        /// was performed on a drop target whose view model implements IDropTarget interface
        ///</summary>
        void Dropped(IDropInfo dropInfo);
    }
}
