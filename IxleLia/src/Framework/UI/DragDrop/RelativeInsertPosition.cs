using System;

namespace IxleLia.Framework.UI.DragDrop
{
    ///<summary>
    /// Relative position of dropped object
    ///</summary>
    [Flags]
    public enum RelativeInsertPosition
    {
        /// <summary>
        /// The drop item is before the target item
        /// </summary>
        BeforeTargetItem = 0,


        /// <summary>
        /// The drop item is after the target item
        /// </summary>
        AfterTargetItem = 1,

        /// <summary>
        /// The drop item is over the target item
        /// </summary>
        TargetItemCenter = 2
    }
}
