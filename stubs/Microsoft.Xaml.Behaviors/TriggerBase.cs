// Stand-in for Microsoft.Xaml.Behaviors.Wpf (TriggerBase, TriggerBase<T>): a trigger holds a
// collection of actions, attaches them to its own element, and runs them all in InvokeActions.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Animatable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        private readonly AttachedObjectCore _core;

        internal TriggerBase(Type associatedType)
        {
            _core = new AttachedObjectCore(this, associatedType);
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        protected DependencyObject AssociatedObject => _core.AssociatedObject;

        DependencyObject IAttachedObject.AssociatedObject => _core.AssociatedObject;

        protected void InvokeActions(object parameter)
        {
            foreach (var action in Actions)
                action.CallInvoke(parameter);
        }

        public void Attach(DependencyObject dependencyObject)
        {
            if (!_core.Attach(dependencyObject))
                return;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            if (_core.AssociatedObject == null)
                return;
            OnDetaching();
            Actions.Detach();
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

    public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
    {
        protected TriggerBase() : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
