/*
 * Forwards an element's load, unload and visibility changes to the IViewModel in its DataContext.
 * The view model is captured on Loaded and cleared on Unloaded. Visibility changes re-read the
 * DataContext, so a replaced view model is picked up, and the previous one is told it was unloaded
 * only when the DataContext no longer holds any IViewModel.
 */
using System;
using System.Windows;
using IxleLia.Framework.UI;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class NotifyViewModelOfLifecycleEventsBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The last view model that was notified; null when the DataContext held none, or after
        /// Unloaded.
        /// </summary>
        IViewModel _viewModel;

        protected override void OnAttached()
        {
            AssociatedObject.Loaded += HandleLoaded;
            AssociatedObject.Unloaded += HandleUnloaded;
            AssociatedObject.IsVisibleChanged += HandleIsVisibleChanged;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= HandleLoaded;
            AssociatedObject.Unloaded -= HandleUnloaded;
            AssociatedObject.IsVisibleChanged -= HandleIsVisibleChanged;
        }

        void HandleIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The window might get a new viewmodel (done manually in some cases).
            var newViewmodel = AssociatedObject.DataContext as IViewModel;
            if(_viewModel != null && newViewmodel == null)
            {
                _viewModel.NotifyViewUnloaded();
            }

            _viewModel = newViewmodel;

            // e.NewValue is the boxed new IsVisible value, so true sends NotifyViewVisible and
            // false sends NotifyViewInvisible.
            if(_viewModel != null && !Convert.ToBoolean(e.NewValue))
            {
                _viewModel.NotifyViewInvisible();
            }
            else if (_viewModel != null && Convert.ToBoolean(e.NewValue))
            {
                _viewModel.NotifyViewVisible();
            }
        }

        void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
                _viewModel.NotifyViewUnloaded();

            _viewModel = null;
        }

        void HandleLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel = AssociatedObject.DataContext as IViewModel;
            if (_viewModel != null)
                _viewModel.NotifyViewLoaded();
        }
    }
}
