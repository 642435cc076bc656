namespace IxleLia.Framework.UI.DragDrop
{
    ///<summary> Interface that must be implemented by any
    /// drag model that has support for dropping elements in it.
    ///</summary>
    public interface IDropTarget
    {
        /// <summary>
        /// Callback for drag operation
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>
        /// Callback for drop operation
        /// </summary>
        void Drop(IDropInfo dropInfo);
    }
}
