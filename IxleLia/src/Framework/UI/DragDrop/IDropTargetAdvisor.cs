using System.Windows;

namespace IxleLia.Framework.UI.DragDrop
{
    /// <summary>
    /// This interface is implemented by drop target advisors, such as the
    /// default drop target advisor <see cref="DropTargetAdvisor"/>.
    /// </summary>
    public interface IDropTargetAdvisor
    {
        /// <summary>
        /// This method will be called when all the Drag and drop initialization
        /// is completed but the advisor hasn't been tested for initial eligibility yet
        /// </summary>
        UIElement TargetUI { get; set; }

        /// <summary>
        /// Tells the handler whether the advisor's drop credentials
        /// are in terms of the top left corner of the drag visual or
        /// the mouse pointer.
        /// </summary>
        bool ApplyMouseOffset { get; }

        /// <summary>
        /// Tests whether the give IDataObject is valid for the drop target.
        /// Implementations must look at the "Format" name in the DataFormat
        /// to see if they support any of the possible data transfer types.
        /// </summary>
        bool IsValidDataObject(IDataObject obj);

        /// <summary>
        /// Handles any drop notifications. This method is called when
        /// the payload of new data has been accepted by the generic machinery
        /// of the drag drop handler and is ready to be transferred to the
        /// target. This method is responsible for getting data and marshalling
        /// across ownership and actively performing the drop. This method should
        /// be used to make the view model aware of the dragging result.
        /// </summary>
        ///
        /// <param name="obj">The data object corresponding to the drop</param>
        /// <param name="dropPoint">The point on the targetUI where the drop occured</param>
        void OnDropCompleted(IDataObject obj, Point dropPoint);

        /// <summary>
        /// Updates the drop effects based on the data, the allowed effect from the data
        /// and the current effects. This method is used by the drop target advisor to specify
        /// a particular update technique. Look at DefaultDropTargetAdvisor to see a typical
        /// way to handle this situation.
        /// </summary>
        ///
        /// <param name="obj">the dragged data object</param>
        /// <param name="effects">the drag effects as specified by the model</param>
        /// <param name="allowedEffects">the effects that are allowed by the drag source</param>
        DragDropEffects UpdateEffects(IDataObject obj, DragDropEffects effects, DragDropEffects allowedEffects);

        /// <summary>
        /// Returns an adorner that will be used for drawing visual feedback during
        /// a drag operation. Uses a geometry drawing visual that gives a dashed
        /// line around the outside of the ghosted drag image.
        /// </summary>
        ///
        /// <param name="obj">the dragged data object</param>
        /// <returns>The drawn visual showing feedback of where the item will be dropped</returns>
        UIElement GetVisualFeedback(IDataObject obj);

        /// <summary>
        /// Returns the visual container of the drop target, required to draw an adorner during
        /// a drag. Can be null if this operation isn't really necessary or can't easily be
        /// implementable. A reasonable default that works for Single-select and
        /// Multiple-select scenario is the top window that contains the containing ListBox.
        /// </summary>
        /// <returns>Topmost visual container of the drop target</returns>
        UIElement GetTopContainer();
    }
}
