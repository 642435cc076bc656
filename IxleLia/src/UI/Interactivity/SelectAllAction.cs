/*
 * Trigger action that selects all text in the attached TextBox or RichTextBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class SelectAllAction : TriggerAction<TextBoxBase>
    {
        protected override void Invoke(object parameter)
        {
            AssociatedObject.SelectAll();
        }
    }
}
