/*
 * Keeps a master list and the single selection of a selector in step: the selector shows the
 * master's first item, and a new selection in the control replaces the master's contents.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxleLia.Framework.UI
{
    /// <summary>
    /// After a selection made in the control, the master list holds at most that one item, because
    /// the handler clears the master before adding the selected item. Items after the first in the
    /// master never reach the selector.
    /// </summary>
    public class SelectorListSynchronizer : IListSynchronizer
    {
        private readonly IList _masterList;
        private readonly Selector _selector;
        /// <summary>
        /// True while one side is being written from the other. The SelectionChanged or
        /// CollectionChanged event that this write raises is then ignored instead of being echoed
        /// back.
        /// </summary>
        private bool _isUpdating;

        public SelectorListSynchronizer(IList masterList, Selector selector)
        {
            _masterList = masterList;
            _selector = selector;
        }

        public void StartSynchronizing()
        {
            // Unsubscribing first keeps a second call to StartSynchronizing from attaching the
            // handlers twice. Removing a handler that was never attached does nothing.
            StopSynchronizing();
            // The selector is set before any handler is attached, so this initial selection is not
            // copied back into the master list.
            UpdateSelector();
            _selector.SelectionChanged += HandleSelectionChanged;
            // A master list that raises no CollectionChanged is only read here, at start. Its
            // later changes never reach the selector.
            if (_masterList is INotifyCollectionChanged notifying)
            {
                notifying.CollectionChanged += HandleMasterListChanged;
            }
        }

        public void StopSynchronizing()
        {
            _selector.SelectionChanged -= HandleSelectionChanged;
            if (_masterList is INotifyCollectionChanged notifying)
            {
                notifying.CollectionChanged -= HandleMasterListChanged;
            }
        }

        private void HandleMasterListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!_isUpdating)
            {
                UpdateSelector();
            }
        }

        private void UpdateSelector()
        {
            _isUpdating = true;
            try
            {
                // For example, a master of [a, b] selects a, and an empty master clears the
                // selection.
                _selector.SelectedItem = _masterList.Count > 0 ? _masterList[0] : null;
            }
            finally
            {
                _isUpdating = false;
            }
        }

        private void HandleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of nested selectors bubble up to this one; only its own count.
            if (_isUpdating || !ReferenceEquals(e.OriginalSource, _selector))
            {
                return;
            }

            _isUpdating = true;
            try
            {
                // Clearing and adding raise CollectionChanged on the master, which
                // HandleMasterListChanged skips because _isUpdating is set.
                _masterList.Clear();
                // When the selection was cleared, the master list is left empty.
                if (_selector.SelectedItem != null)
                {
                    _masterList.Add(_selector.SelectedItem);
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }
    }
}
