/*
 * Lets a control take on selection handling from outside. RegisterSelectionProvider supplies
 * delegates that read, count, clear, add to and remove from a selection. NotifySelectionChanged
 * signals a change, and UnregisterSelectionProvider drops the delegates.
 */
using System;
using System.Collections;

namespace IxleLia.Framework.UI
{
    /// <summary>
    /// This interface can be used within <see cref="BindableSelectionAdvisor"/> via attached property to allow a target to manually the insertion of dragged item.
    /// Perfect for TabControl.
    /// </summary>
    public interface IItemSelectionTarget
    {
        void UnregisterSelectionProvider();

        void NotifySelectionChanged();

        void RegisterSelectionProvider(Func<IEnumerable> selectionProvider, Func<int> countProvider, Action clearSelection, Action<IEnumerable> addToSelection, Action<IEnumerable> removeFromSelection);
    }
}
