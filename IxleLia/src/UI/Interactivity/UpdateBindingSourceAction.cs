/*
 * Trigger action that pushes the current value of one dependency property on the attached object
 * back to its binding source, whatever the binding's own update timing is.
 */
using System.Windows;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class UpdateBindingSourceAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty PropertyProperty =
            DependencyProperty.Register("Property", typeof(DependencyProperty), typeof(UpdateBindingSourceAction), new UIPropertyMetadata(null));

        public DependencyProperty Property
        {
            get { return (DependencyProperty)GetValue(PropertyProperty); }
            set { SetValue(PropertyProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            // When no property is set, or the property has no binding, the action does nothing.
            if (Property == null)
                return;

            var bind = BindingOperations.GetBindingExpression(AssociatedObject, Property);
            if (bind == null)
                return;

            bind.UpdateSource();
        }
    }
}
