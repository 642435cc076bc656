/*
 * Every insert, replace, remove and clear goes through an override that attaches or detaches this
 * collection's handler on the item before the base class changes the list and raises its own
 * events. Subclasses extend adds and single removals through the virtual ProcessAddedItem and
 * ProcessRemovedItem.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace IxleLia.Framework.Collections
{
    /// <summary>
    /// Provides a way to focus any potential property changed event from any child objects as just the
    /// child object and the original property name that was changed.
    /// </summary>
    public class ChildMonitoringObservableCollection<T> : ObservableCollection<T>
        where T: INotifyPropertyChanged
    {
        public event EventHandler<ChildPropertyChangedEventArgs> ChildPropertyChanged;

        private void AttachPropertyChangedEventHandler(T item)
        {
            // Detaching first means an item that is already subscribed still ends up with one
            // handler, so its changes are not reported twice; removing a handler that was never
            // added does nothing.
            DetachPropertyChangedEventHandler(item);
            item.PropertyChanged += HandleChildPropertyChanged;
        }

        private void DetachPropertyChangedEventHandler(T item)
        {
            item.PropertyChanged -= HandleChildPropertyChanged;
        }

        private void HandleChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is passed on as the child, so listeners can tell which item changed.
            OnChildPropertyChanged(new ChildPropertyChangedEventArgs(sender, e.PropertyName));
        }

        protected override void InsertItem(int index, T item)
        {
            ProcessAddedItem(item);
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            ProcessRemovedItem(Items[index]);
            ProcessAddedItem(item);
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before the base removal, while it is still at that index.
            var item = Items[index];
            ProcessRemovedItem(item);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in Items)
            {
                DetachPropertyChangedEventHandler(item);
            }
            base.ClearItems();
        }

        protected virtual void OnChildPropertyChanged(ChildPropertyChangedEventArgs e)
        {
            if (ChildPropertyChanged != null) ChildPropertyChanged(this, e);
        }

        protected virtual void ProcessAddedItem(T item)
        {
            AttachPropertyChangedEventHandler(item);
        }

        protected virtual void ProcessRemovedItem(T item)
        {
            DetachPropertyChangedEventHandler(item);
        }
    }
    
    public class ChildPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        /// <summary>
        /// The item whose PropertyChanged event was forwarded.
        /// </summary>
        public object ChildObject { get; }

        public ChildPropertyChangedEventArgs(object childObject, string propertyName)
            : base(propertyName)
        {
            ChildObject = childObject;
        }
    }
}
