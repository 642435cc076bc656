/*
 * Keeps a target list (such as a multi-select control's SelectedItems) equal to a master list
 * (the view model's selection). Starting copies the master into the target; afterwards each
 * change of either list that raises CollectionChanged is applied to the other. A flag stops the
 * change that is being copied from being copied back.
 */
using System.Collections;
using System.Collections.Specialized;

namespace IxleLia.Framework.UI
{
    public class TwoListSynchronizer : IListSynchronizer
    {
        private readonly IList _masterList;
        private readonly IList _targetList;
        /// <summary>
        /// HandleCollectionChanged checks this flag and sets it, and CopyAll also sets it, so a
        /// change being copied does not come back as a new change.
        /// </summary>
        private bool _isUpdating;

        public TwoListSynchronizer(IList masterList, IList targetList)
        {
            _masterList = masterList;
            _targetList = targetList;
        }

        public void StartSynchronizing()
        {
            StopSynchronizing();
            // Whatever the target held before is discarded, so the master wins at start. The copy
            // runs before listening, so it raises nothing that is handled.
            CopyAll(_masterList, _targetList);
            Listen(_masterList, true);
            Listen(_targetList, true);
        }

        public void StopSynchronizing()
        {
            Listen(_masterList, false);
            Listen(_targetList, false);
        }

        private void Listen(IList list, bool listen)
        {
            if (list is INotifyCollectionChanged notifying)
            {
                // Removing before adding leaves each list with one subscription, however often
                // Listen is called with true.
                notifying.CollectionChanged -= HandleCollectionChanged;
                if (listen)
                {
                    notifying.CollectionChanged += HandleCollectionChanged;
                }
            }
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }

            var source = (IList)sender;
            // Both lists share this handler, so the sender is one of them. Any sender other than
            // the master is treated as the target.
            var destination = ReferenceEquals(source, _masterList) ? _targetList : _masterList;

            _isUpdating = true;
            try
            {
                // A Reset carries no item lists, so the whole source is copied instead.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    CopyAll(source, destination);
                    return;
                }

                // A Replace gives both OldItems and NewItems and is applied as a removal and then
                // an addition. A Move does the same, so the moved item ends up last in the
                // destination.
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                    {
                        // Remove drops only the first equal item, one per removed item.
                        destination.Remove(item);
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        // Items already in the destination are skipped, so it gains no duplicates
                        // even when the source has them.
                        if (!destination.Contains(item))
                        {
                            destination.Add(item);
                        }
                    }
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }

        private void CopyAll(IList source, IList destination)
        {
            // Restoring the earlier value, not false, lets CopyAll run inside
            // HandleCollectionChanged while the flag stays set until that handler's finally clears
            // it.
            var wasUpdating = _isUpdating;
            _isUpdating = true;
            try
            {
                destination.Clear();
                foreach (var item in source)
                {
                    destination.Add(item);
                }
            }
            finally
            {
                _isUpdating = wasUpdating;
            }
        }
    }
}
