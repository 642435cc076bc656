/*
 * Base class implementing INotifyPropertyChanged. Every RaisePropertyChanged overload reduces to a
 * property name and then to one virtual method that invokes listeners, followed by an override
 * hook. The Connect helpers turn events from other objects into change notifications for a
 * property of this object, subscribing weakly and returning an IDisposable that ends the link.
 * SetValue stores a field and notifies only when the value actually changes.
 */
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Reactive.Linq;

using IxleLia.Framework.Extensions;
using System.ComponentModel;
using System.Linq.Expressions;
using System;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace IxleLia.Framework.UI
{
    public class NotifyingObject : INotifyPropertyChanged
    {
        protected static readonly string AllProperties = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes the name from a lambda such as () =&gt; this.Header, so renaming the property
        /// keeps the notification in step.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var propertyName = SymbolExtensions.GetPropertySymbol(propertyExpression);
            RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(PropertyInfo property)
        {
            RaisePropertyChanged(property.Name);
        }

        /// <summary>
        /// With no argument the compiler supplies the calling member's name, so a property setter
        /// can call it bare.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            // Copied to a local so that a handler removed on another thread between the check and
            // the call cannot cause a null invocation.
            var eh = this.PropertyChanged;
            if (null != eh)
            {
                eh(this, e);
            }

            // Subclasses react through this hook, which runs after all external listeners have
            // been notified.
            OnPropertyChangedOverride(e);
        }

        protected virtual void OnPropertyChangedOverride(PropertyChangedEventArgs e)
        {
        }

        protected IDisposable ConnectPropertyNotifications<TSource, TSourceProperty, TTargetProperty>(TSource source, Expression<Func<TSource, TSourceProperty>> sourceProperty, Expression<Func<TTargetProperty>> targetProperty)
            where TSource : INotifyPropertyChanged
        {
            // The callback receives the target as a parameter instead of capturing this, and the
            // property name is resolved from the expression on each notification.
            return source.ObservePropertyChanged(sourceProperty).SubscribeWeakly(this, (target, v) => target.RaisePropertyChanged(targetProperty));
        }

        protected IDisposable ConnectPropertyNotificationsToSelectionChanged<TItemType, TTargetProperty>(ItemSelection<TItemType> collection, Expression<Func<TTargetProperty>> targetProperty)
        {
            // Rx looks up the SelectionChanged event by name through reflection, so renaming that
            // event fails only at run time.
            return Observable.FromEventPattern<EventArgs>(collection, "SelectionChanged")
                .SubscribeWeakly(this, (target, v) => target.RaisePropertyChanged(targetProperty));
        }

        protected IDisposable ConnectPropertyNotificationsToCollectionChanged<TItemType, TTargetProperty>(ObservableCollection<TItemType> collection, Expression<Func<TTargetProperty>> targetProperty)
        {
            var propertyName = SymbolExtensions.GetPropertySymbol(targetProperty);
            return Observable.FromEvent<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(h =>
            {
                // Adapts Rx's one-argument handler to the two-argument
                // NotifyCollectionChangedEventHandler, dropping the sender.
                return (sender, e) => h(e);
            }, h =>
            {
                collection.CollectionChanged += h;
            }, h =>
            {
                collection.CollectionChanged -= h;
            }).SubscribeWeakly(this, (target, v) => target.RaisePropertyChanged(propertyName));
        }

        protected IDisposable ConnectPropertyNotificationsToEvent<TEventArgs, TTargetProperty>(Action<EventHandler<TEventArgs>> addHandler, Action<EventHandler<TEventArgs>> removeHandler, Expression<Func<TTargetProperty>> targetProperty)
            where TEventArgs : EventArgs
        {
            var propertyName = SymbolExtensions.GetPropertySymbol(targetProperty);
            return Observable.FromEventPattern(addHandler, removeHandler)
                .SubscribeWeakly(this, (target, v) => target.RaisePropertyChanged(propertyName));
        }

        protected IDisposable ConnectPropertyNotificationsToDispatcherAction<TEventArgs>(Action<EventHandler<TEventArgs>> addHandler, Action<EventHandler<TEventArgs>> removeHandler, Action<NotifyingObject, System.Reactive.EventPattern<TEventArgs>> action)
            where TEventArgs : EventArgs
        {
            // ObserveOnDispatcher uses the dispatcher of the thread calling this method, so the
            // action runs there even when the event fires on a worker thread.
            return Observable.FromEventPattern(addHandler, removeHandler)
                .ObserveOnDispatcher()
                .SubscribeWeakly(this, action);
        }

        protected IDisposable ConnectPropertyNotificationsToEvent<TEventHandler, TEventArgs, TTargetProperty>(Func<Action<TEventArgs>, TEventHandler> eventHandlerConverter, Action<TEventHandler> addHandler, Action<TEventHandler> removeHandler, Expression<Func<TTargetProperty>> targetProperty)
        {
            var propertyName = SymbolExtensions.GetPropertySymbol(targetProperty);
            return Observable.FromEvent(eventHandlerConverter, addHandler, removeHandler)
                .SubscribeWeakly(this, (target, v) => target.RaisePropertyChanged(propertyName));
        }

        /// <summary>
        /// Raises one notification named AllProperties instead of one per property.
        /// </summary>
        protected void RaiseAllPropertiesChanged()
        {
            this.RaisePropertyChanged(AllProperties);
        }

        public virtual void SetValue<T>(Expression<Func<T>> propertyExpression, ref T field, T value)
        {
            // Uses the default equality comparer for T; an equal value, such as a string with the
            // same content, raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            var propertyName = SymbolExtensions.GetPropertySymbol(propertyExpression);

            // The field is assigned before notifying so that listeners read the new value.
            field = value;

            this.RaisePropertyChanged(propertyName);
        }
    }
}
