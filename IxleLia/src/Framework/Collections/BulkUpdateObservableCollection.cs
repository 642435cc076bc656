/*
 * Observable collection with a bulk add: AddRange changes the inner list directly and then
 * raises a single Reset (with Count and Item[]) instead of one notification per item, so a bound
 * list view rebuilds once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace IxleLia.Framework.Collections
{
    public class BulkUpdateObservableCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();
            foreach (var item in items.ToArray())
            {
                Items.Add(item);
            }
            RaiseReset();
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
