/*
 * Observable collection whose contents can be rebuilt in one batch: Execute lets the caller change
 * the items freely and then raises a single Reset, so bound controls update once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace IxleLia.UI.ViewModels
{
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        public ExtendedObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }

        public void Execute(Action<IList<T>> batch)
        {
            CheckReentrancy();
            batch(Items);
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
