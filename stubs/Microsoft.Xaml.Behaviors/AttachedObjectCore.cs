// Stand-in for Microsoft.Xaml.Behaviors.Wpf: the attach/detach bookkeeping shared by behaviours,
// triggers and trigger actions.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    internal sealed class AttachedObjectCore
    {
        private readonly Type _associatedType;
        private readonly object _owner;

        public AttachedObjectCore(object owner, Type associatedType)
        {
            _owner = owner;
            _associatedType = associatedType;
        }

        public DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// Returns false when the object is already attached to this very target.
        /// </summary>
        public bool Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return false;
            if (AssociatedObject != null)
                throw new InvalidOperationException($"{_owner.GetType().Name} is already attached to another object.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{_owner.GetType().Name} can only be attached to a {_associatedType.Name}, not to a {dependencyObject.GetType().Name}.");
            AssociatedObject = dependencyObject;
            return dependencyObject != null;
        }

        public void Clear()
        {
            AssociatedObject = null;
        }
    }
}
