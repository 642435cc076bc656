// Stand-in for Microsoft.Xaml.Behaviors.Wpf (TriggerAction, TriggerAction<T>): an action that a
// trigger runs through Invoke, attached to the same element as its trigger.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class TriggerAction : Animatable, IAttachedObject
    {
        private readonly AttachedObjectCore _core;

        internal TriggerAction(Type associatedType)
        {
            _core = new AttachedObjectCore(this, associatedType);
        }

        protected DependencyObject AssociatedObject => _core.AssociatedObject;

        DependencyObject IAttachedObject.AssociatedObject => _core.AssociatedObject;

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        protected abstract void Invoke(object parameter);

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

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
