/*
 * Content control that carries an extra data template and a ShowAlternativeTemplate flag, off by
 * default, saying whether that template should be used. The code only stores these two values, and
 * nothing here swaps the templates itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace IxleLia.UI.Controls
{
    internal class AlternativeTemplateControl : ContentControl
    {
        public static readonly DependencyProperty AlternativeTemplateProperty;

        static AlternativeTemplateControl()
        {
            AlternativeTemplateProperty = DependencyProperty.Register("AlternativeTemplate", typeof(DataTemplate), typeof(AlternativeTemplateControl), new UIPropertyMetadata(null));
            ShowAlternativeTemplateProperty = DependencyProperty.Register("ShowAlternativeTemplate", typeof(bool), typeof(AlternativeTemplateControl), new UIPropertyMetadata(false));
            // Overriding the default style key makes WPF look up a theme style keyed by this type
            // instead of reusing the ContentControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AlternativeTemplateControl), new FrameworkPropertyMetadata(typeof(AlternativeTemplateControl)));
        }

        public DataTemplate AlternativeTemplate
        {
            get { return (DataTemplate)GetValue(AlternativeTemplateProperty); }
            set { SetValue(AlternativeTemplateProperty, value); }
        }

        public static readonly DependencyProperty ShowAlternativeTemplateProperty;

        public bool ShowAlternativeTemplate
        {
            get { return (bool)GetValue(ShowAlternativeTemplateProperty); }
            set { SetValue(ShowAlternativeTemplateProperty, value); }
        }
    }
}
