using System.Windows;

namespace IxleLia.Framework.UI.DragDrop
{
    /// <summary>
    /// Thin adapter interface between ListBox's UI-centric events and the
    /// more abstract view-model level events.
    /// </summary>
    ///
    /// <remarks>
    /// This interface must be implemented by any object on the view-model
    /// level that can be a drag source. In most cases, the view-model can
    /// implement this object itself, but in special cases, there may be
    /// a different class that is implementing the drop target advisor.
    /// </remarks>
    public interface IDragSourceAdvisor
    {
        /// <summary>
        /// This method will be called when all the Drag and drop initialization
        /// is completed but the advisor hasn't been tested for initial eligibility yet
        /// </summary>
        UIElement SourceUI { get; set; }

        /// <summary>
        /// Tells the handler whether this drag source supports copy or move directions.
        /// </summary>
        DragDropEffects SupportedEffects { get; }

        /// <summary>
        /// Returns the data object corresponding to the specified drag item.
        /// The object can be null is there's nothing available to be dragged, always
        /// a good default. Its type can be whatever the advisor supports, it may not
        /// necessarily be the type of the actual item.
        /// </summary>
        ///
        /// <param name="draggedElt">
        /// The item of the drag source that we're about to drag
        /// </param>
        /// <returns>
        /// A <see cref="DataObject"/> instance that contains the Drag source visual and
        /// a DataContext object contained within the visual.
        /// </returns>
        DataObject GetDataObject(UIElement draggedElt);

        /// <param name="draggedElt">The element that is being dragged.</param>
        void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects);

        /// <summary>
        /// Returns whether the specified drag item corresponds to a draggable item.
        /// Will typically just do a null check, but can do additional checks (check for instance
        /// if a control key is pressed).
        /// </summary>
        ///
        /// <param name="dragElt">The element that is being dragged.</param>
        /// <returns>
        /// true if the item can be dragged, false if it can't
        /// </returns>
        bool IsDraggable(UIElement dragElt);

        /// <summary>
        /// Returns the visual container of the drag source, required to draw an adorner during
        /// a drag. Can be null if this opration isn't really necessary or can't easily be
        /// implementable. A reasonable default that works for Single-select and
        /// Multiple-select scenario is the top window that contains the containing ListBox.
        /// </summary>
        ///
        /// <returns>
        /// The top container that can be used to compute drag indicator widths and heights
        /// </returns>
        UIElement GetTopContainer();
    }
}
