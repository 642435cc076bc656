// Stand-in for Microsoft.Xaml.Behaviors.Wpf (AttachableCollection<T>, BehaviorCollection,
// TriggerCollection, TriggerActionCollection): collections that attach every item to the
// collection's element, including items added or removed after it was attached.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private List<T> _attachedItems = new List<T>();

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += HandleCollectionChanged;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The collection is already attached to another object.");
            AssociatedObject = dependencyObject;
            foreach (var item in this)
                item.Attach(dependencyObject);
        }

        public void Detach()
        {
            foreach (var item in this)
                item.Detach();
            AssociatedObject = null;
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items are compared with the list attached so far, which also covers Reset, where the
            // event carries no old items.
            var current = this.ToList();
            foreach (var removed in _attachedItems.Where(item => !current.Contains(item)))
                removed.Detach();
            if (AssociatedObject != null)
            {
                // Adding an item that is already in the collection is not rejected here, unlike
                // Microsoft.Xaml.Behaviors, which throws InvalidOperationException; the repeated
                // item is attached only once and stays attached until its last copy is removed.
                foreach (var added in current.Where(item => !_attachedItems.Contains(item)))
                    added.Attach(AssociatedObject);
            }
            _attachedItems = current;
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType(), true);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        internal BehaviorCollection()
        {
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        internal TriggerCollection()
        {
        }
    }

    public class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        internal TriggerActionCollection()
        {
        }
    }
}
