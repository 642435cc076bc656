/*
 * Adds bulk add and remove to the child-monitoring collection: items go straight into the inner
 * Items list, bypassing the per-item insert and remove overrides and their events, while each item
 * is still hooked or unhooked for child change tracking, and one Reset notification follows the
 * whole batch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace IxleLia.Framework.Collections
{
    public class ChildMonitoringBulkUpdateObservableCollection<T> : ChildMonitoringObservableCollection<T>
        where T : INotifyPropertyChanged
    {
        public void AddRange(IEnumerable<T> items)
        {
            // Copying to an array enumerates the input once, so the hook loop and the list add see
            // the same items even for a lazy query.
            T[] itemsArray = items.ToArray();

            if (Items is List<T>)
            {
                foreach (var item in itemsArray)
                {
                    ProcessAddedItem(item);
                }

                ((List<T>) Items).AddRange(itemsArray);
            }
            else
            {
                foreach (var item in itemsArray)
                {
                    ProcessAddedItem(item);
                    Items.Add(item);
                }
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]")); // This is not a strongly named property
            // Count and Item[] are raised by hand because writes to Items skip the base class's
            // notifications; Reset is raised even when nothing changed, such as for an empty
            // input.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToArray())
            {
                ProcessRemovedItem(item);
                Items.Remove(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]")); // This is not a strongly named property
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Clears all items in the collection and adds all of the specified items.
        /// </summary>
        public void ClearAndAddRange(IEnumerable<T> items)
        {
            foreach (var item in Items)
            {
                ProcessRemovedItem(item);
            }
            Items.Clear();
            AddRange(items);
        }
    }
}
