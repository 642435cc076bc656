/*
 * Lets a window's view model veto closing. On the Closing event, the IWindowViewModel in the
 * DataContext is asked CanClose, and an answer of false cancels the close.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;
using IxleLia.Framework.UI;

namespace IxleLia.UI.Interactivity
{
    internal class QueryViewModelCanCloseBeforeClosing : Behavior<Window>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Closing += HandleClosing;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Closing -= HandleClosing;
        }

        void HandleClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var vm = AssociatedObject.DataContext as IWindowViewModel;
            // Every close attempt on a window whose DataContext is not an IWindowViewModel throws
            // here.
            if (vm == null)
                throw new IxleLiaException("Window's ViewModel must implement IWindowViewModel to use the QueryViewModelBeforeClosing behavior");

            if (vm.CanClose() == false)
                e.Cancel = true;
        }
    }
}
