/*
 * Trigger that fires its actions on the second left-button press of a double click. It uses the
 * tunneling preview event, so an ancestor sees the press before descendant controls can mark it
 * handled.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class PreviewLeftMouseButtonDoubleClickTrigger : TriggerBase<FrameworkElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseLeftButtonDown += HandleClick;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewMouseLeftButtonDown -= HandleClick;
        }

        void HandleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                InvokeActions(null);
        }
    }
}
