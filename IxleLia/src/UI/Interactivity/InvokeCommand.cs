/*
 * Trigger action that runs a bound command when its trigger fires, passing either the set
 * CommandParameter or the trigger's own event argument. Command and CommandParameter are
 * dependency properties, so markup can bind them.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class InvokeCommand: TriggerAction<FrameworkElement>
    {
        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            // A non-null CommandParameter is tried first. If the command refuses it, the trigger's
            // parameter is tried instead, so a command whose CanExecute is false for the set value
            // may still run with the event argument.
            if (CommandParameter != null && Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
            else if (Command != null && Command.CanExecute(parameter))
                Command.Execute(parameter);
        }
            
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof (ICommand), typeof (InvokeCommand), new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof (object), typeof (InvokeCommand), new UIPropertyMetadata(null));
    }
}
