/*
 * Connects a ListBox's selection to an IItemSelectionTarget. The target receives delegates that
 * read, count, clear, add to and remove from the list's SelectedItems, and every SelectionChanged
 * is forwarded to it. Registration happens only while the list is loaded and a target is set.
 * Unloading, detaching or replacing the target undoes it, so each registration is paired with one
 * unregistration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using IxleLia.UI.Controls;

namespace IxleLia.Framework.UI.Behaviors
{
    public class BindItemSelection : Behavior<ListBox>
    {
        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register(
            "Target", typeof (IItemSelectionTarget), typeof (BindItemSelection),
            new UIPropertyMetadata(null, HandleTargetChanged));

        /// <summary>
        /// Holds the target that currently has the delegates, or null when nothing is registered,
        /// which makes a second unregister a no-op.
        /// </summary>
        private IItemSelectionTarget _registeredTarget;

        public IItemSelectionTarget Target
        {
            get { return (IItemSelectionTarget) GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.Loaded += HandleLoaded;
            this.AssociatedObject.Unloaded += HandleUnloaded;

            // Loaded has already fired when the behaviour is attached to a list that is on screen,
            // so registration is done here instead of waiting for that event.
            if (AssociatedObject.IsLoaded)
            {
                RegisterWithTarget();
            }
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            RegisterWithTarget();
        }

        private void RegisterWithTarget()
        {
            if(Target == null)
            { 
                return;
            }

            _registeredTarget = Target;
            // The delegates read SelectedItems when they are called, so the target always sees the
            // list's live selection rather than a snapshot.
            _registeredTarget.RegisterSelectionProvider(
                () => this.AssociatedObject.SelectedItems,
                () => this.AssociatedObject.SelectedItems.Count,
                () => this.AssociatedObject.SelectedItems.Clear(),
                HandleAddToSelection,HandleRemoveFromSelection);

            // Subscribed only after a successful registration, so the handler never runs without a
            // registered target.
            AssociatedObject.SelectionChanged += HandleListSelectionChanged;
        }

        private void HandleListSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            _registeredTarget.NotifySelectionChanged();
        }

        private void HandleAddToSelection(IEnumerable selection)
        {
            // With nothing selected on a DraggableMultiSelectionListView, the whole set goes to
            // SetSelectedItems in one call instead of item by item.
            if (this.AssociatedObject.SelectedItems.Count == 0 && this.AssociatedObject is DraggableMultiSelectionListView)
            {
                (this.AssociatedObject as DraggableMultiSelectionListView).SetSelectedItems(selection);
                return;
            }

            foreach (var item in selection)
            {
                this.AssociatedObject.SelectedItems.Add(item);
            }
        }

        private void HandleRemoveFromSelection(IEnumerable selection)
        {
            foreach (var item in selection)
            {
                this.AssociatedObject.SelectedItems.Remove(item);
            }
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            UnregisterFromOldTarget();
        }

        private static void HandleTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as BindItemSelection)).HandleTargetChanged(e.NewValue as IItemSelectionTarget);
        }

        private void HandleTargetChanged(IItemSelectionTarget target)
        {
            // The old target is released first, even when the new value is null. Registration then
            // reads the Target property, which already holds the new value.
            UnregisterFromOldTarget();
                
            if (this.AssociatedObject != null && this.AssociatedObject.IsLoaded)
            {
                RegisterWithTarget();
            }
        }

        private void UnregisterFromOldTarget()
        {
            if (_registeredTarget == null)
            {
                return;
            }

            // Unsubscribing before the field is cleared keeps the selection handler from reaching
            // a null target.
            this.AssociatedObject.SelectionChanged -= HandleListSelectionChanged;
            _registeredTarget.UnregisterSelectionProvider();
            _registeredTarget = null;
        }

        protected override void OnDetaching()
        {
            UnregisterFromOldTarget();
            this.AssociatedObject.Loaded -= HandleLoaded;
            this.AssociatedObject.Unloaded -= HandleUnloaded;
            base.OnDetaching();
        }
    }
}
