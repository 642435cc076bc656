/*
 * Lets a bound string or Uri set a WebBrowser's Source through an attached property whose change
 * callback converts each new value and assigns it; other target elements are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxleLia.Framework.UI.Behaviors
{
    public static class WebBrowserBehaviors
    {
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(object), typeof(WebBrowserBehaviors),
                new UIPropertyMetadata(null, BindableSourcePropertyChanged));

        public static object GetBindableSource(DependencyObject obj)
        {
            return obj.GetValue(BindableSourceProperty);
        }

        public static void SetBindableSource(DependencyObject obj, object value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (!(o is WebBrowser browser))
            {
                return;
            }

            Uri uri = null;
            // A blank or whitespace string clears the page by assigning null, and any other string
            // must parse as an absolute URI or the Uri constructor throws; values of any other
            // type also yield null.
            if (e.NewValue is string)
            {
                var url = e.NewValue as string;
                uri = string.IsNullOrWhiteSpace(url) ? null : new Uri(url);
            }
            else if(e.NewValue is Uri)
            {
                uri = e.NewValue as Uri;
            }

            browser.Source = uri;
        }
    }
}
