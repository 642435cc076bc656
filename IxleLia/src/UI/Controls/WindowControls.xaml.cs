/*
 * Hosts the window buttons and keeps their styling in step with the application's theme service.
 * The constructor loads the markup and applies the current theme once; while the control is loaded
 * it listens to the service's property changes. Every change of CurrentTheme rebuilds the control's merged
 * resource dictionaries from what the service returns. Window and ShowCloseButton are plain stored
 * properties, and the close button is shown by default.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace IxleLia.UI.Controls
{
    /// <summary>
    /// Interaction logic for WindowControls.xaml
    /// </summary>
    public partial class WindowControls : UserControl
    {
        public WindowControls()
        {
            this.InitializeComponent();
            Loaded += WindowControls_Loaded;
            Unloaded += WindowControls_Unloaded;
            // The theme is applied once here because the change event only reports later theme
            // switches.
            UpdateTheme();
        }

        public static readonly DependencyProperty WindowProperty = DependencyProperty.Register
        ("Window", typeof(Window), typeof(WindowControls), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register
        ("ShowCloseButton", typeof(bool), typeof(WindowControls), new UIPropertyMetadata(true));

        public Window Window
        {
            get
            {
                return (Window)GetValue(WindowProperty);
            }
            set
            {
                SetValue(WindowProperty, value);
            }
        }

        public bool ShowCloseButton
        {
            get
            {
                return (bool)GetValue(ShowCloseButtonProperty);
            }
            set
            {
                SetValue(ShowCloseButtonProperty, value);
            }
        }

        private void UpdateTheme()
        {
            // The replacement set is built from the current dictionaries before they are cleared;
            // MergedDictionaries has no setter, so it is refilled in place.
            Collection<ResourceDictionary> mergedDictionaries = App.ThemeService.UpdateClientStyleDictionary(Resources.MergedDictionaries);
            Resources.MergedDictionaries.Clear();
            foreach (var mergedDictionary in mergedDictionaries)
            {
                Resources.MergedDictionaries.Add(mergedDictionary);
            }
        }

        private void WindowControls_Loaded(object sender, RoutedEventArgs e)
        {
            App.ThemeService.PropertyChanged -= ThemeService_PropertyChanged;
            App.ThemeService.PropertyChanged += ThemeService_PropertyChanged;
            UpdateTheme();
        }

        private void WindowControls_Unloaded(object sender, RoutedEventArgs e)
        {
            App.ThemeService.PropertyChanged -= ThemeService_PropertyChanged;
        }

        private void ThemeService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a theme switch restyles the control, and other property changes on the service
            // are ignored.
            if (e.PropertyName == "CurrentTheme")
            {
                UpdateTheme();
            }
        }
    }
}
