// Stand-in for Microsoft.Xaml.Behaviors.Wpf: the attach/detach bookkeeping shared by behaviours,
// triggers and trigger actions. Being a Freezable held by the element, an attached object shares
// the element's DataContext for its own bindings.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class AttachedObject : Animatable, IAttachedObject
    {
        private readonly Type _associatedType;

        internal AttachedObject(Type associatedType)
        {
            _associatedType = associatedType;
        }

        protected DependencyObject AssociatedObject { get; private set; }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == AssociatedObject)
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException($"{GetType().Name} is already attached to another object.");
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}, not to a {dependencyObject.GetType().Name}.");
            AssociatedObject = dependencyObject;
            if (dependencyObject == null)
                return;
            AttachParts(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            DetachParts();
            AssociatedObject = null;
        }

        /// <summary>
        /// Attaches what the object holds (a trigger's actions) before OnAttached runs.
        /// </summary>
        internal virtual void AttachParts(DependencyObject dependencyObject)
        {
        }

        internal virtual void DetachParts()
        {
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
