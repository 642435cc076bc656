/*
 * Trigger action that gives keyboard focus to the attached element.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class SetFocus: TriggerAction<FrameworkElement>
    {
        protected override void Invoke(object parameter)
        {
            AssociatedObject.Focus();
        }
    }
}
