/*
 * Keeps an element's visibility tied to its enabled state: visible while enabled, otherwise
 * collapsed when Collapse is true or hidden (keeping its layout space) when false. The state is
 * applied on attach and again on each IsEnabledChanged until detached.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class HiddenWhenDisabledBehavior : Behavior<FrameworkElement>
    {
        public bool Collapse { get; set; }
        
        protected override void OnAttached()
        {
            base.OnAttached();

            // Applied once before subscribing, because no change event fires for an element that
            // is already disabled.
            UpdateVisibility();
            AssociatedObject.IsEnabledChanged += HandleIsEnabledChanged;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            
            AssociatedObject.IsEnabledChanged -= HandleIsEnabledChanged;
        }

        private void HandleIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            AssociatedObject.Visibility = AssociatedObject.IsEnabled
                ? Visibility.Visible
                : Collapse ? Visibility.Collapsed : Visibility.Hidden;
        }
    }
}
