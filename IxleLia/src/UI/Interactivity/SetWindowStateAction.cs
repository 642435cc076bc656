/*
 * Trigger action that sets the WindowState of a bound Window and changes nothing when no window is
 * set. Both values are dependency properties, so they can come from bindings.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class SetWindowStateAction : TriggerAction<FrameworkElement>
    {
        public WindowState WindowState {
            get => (WindowState) GetValue(WindowStateProperty);
            set => SetValue(WindowStateProperty, value);
        }

        public Window Window {
            get => (Window) GetValue(WindowProperty);
            set => SetValue(WindowProperty, value);}

        protected override void Invoke(object parameter)
        {
            if (Window == null)
                return;
            
            Window.WindowState = WindowState;
        }

        public static readonly DependencyProperty WindowProperty =
            DependencyProperty.Register("Window", typeof (Window), typeof (SetWindowStateAction), new UIPropertyMetadata(null));

        /// <summary>
        /// The default is Normal, so an action with no WindowState set restores a minimized or
        /// maximized window.
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(WindowState), typeof(SetWindowStateAction), new UIPropertyMetadata(WindowState.Normal));
    }
}
