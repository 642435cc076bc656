// Stand-in for Microsoft.Xaml.Behaviors.Wpf (Behavior, Behavior<T>): a Freezable that hooks into
// the element it is attached to through OnAttached and unhooks in OnDetaching. Being a Freezable
// held by the element, it shares the element's DataContext for its own bindings.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : Animatable, IAttachedObject
    {
        private readonly AttachedObjectCore _core;

        internal Behavior(Type associatedType)
        {
            _core = new AttachedObjectCore(this, associatedType);
        }

        protected DependencyObject AssociatedObject => _core.AssociatedObject;

        DependencyObject IAttachedObject.AssociatedObject => _core.AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (_core.Attach(dependencyObject))
                OnAttached();
        }

        public void Detach()
        {
            if (_core.AssociatedObject == null)
                return;
            OnDetaching();
            _core.Clear();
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

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
