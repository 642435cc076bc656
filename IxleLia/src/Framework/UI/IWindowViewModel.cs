namespace IxleLia.Framework.UI
{
    /// <summary>
    /// Interface to implement actions to perform before the window gets closed
    /// </summary>
    internal interface IWindowViewModel
    {
        /// <summary>
        /// Checks weather of its safe to close the current window
        /// for example showing a message box to check if the user has made any changes they would like to save before closing
        /// </summary>
        /// <returns>
        /// Returns a bool, true if its safe to close the window, otherwise false
        /// </returns>
        bool CanClose();
    }
}
