/*
 * Observable collection that also indexes its items by a key taken from each item, for direct
 * lookup. Both the base class's per-item overrides and the bulk AddRange and RemoveRange pass each
 * added or removed item through ProcessAddedItem or ProcessRemovedItem, which update the
 * dictionary before attaching or detaching the child handler. Bulk operations write to Items
 * directly and finish with one Reset notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace IxleLia.Framework.Collections
{
    public class BulkUpdateObservableCollectionWithLookup<T, TKey> : ChildMonitoringObservableCollection<T>
        where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Called once per add and once per remove, so an item's key must not change while it is in
        /// the collection, or removal looks up the new key and the old entry stays behind.
        /// </summary>
        private readonly Func<T, TKey> _keyExtractor;
        private Dictionary<TKey, T> _dictionary = new Dictionary<TKey, T>();

        public BulkUpdateObservableCollectionWithLookup(Func<T, TKey> keyExtractor)
        {
            _keyExtractor = keyExtractor;
        }

        public void AddRange(IEnumerable<T> items)
        {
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
            _dictionary.Clear();
            AddRange(items);
        }

        protected override void ProcessAddedItem(T item)
        {
            // The indexer overwrites, so among items sharing a key only the last added stays in
            // the dictionary, and removing any of them removes that key.
            _dictionary[_keyExtractor(item)] = item;
            base.ProcessAddedItem(item);
        }

        protected override void ProcessRemovedItem(T item)
        {
            _dictionary.Remove(_keyExtractor(item));
            base.ProcessRemovedItem(item);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _dictionary.Clear();
        }

        public T GetByKey(TKey id)
        {
            T result;
            // A missing key gives default(T), which is null for reference types; a null key throws
            // from the dictionary.
            return _dictionary.TryGetValue(id, out result) ? result : default(T);
        }
    }
}
