/*
 * A WPF value converter that maps a bound value to Visibility, showing the element unless the
 * value equals the converter parameter.
 */
using IxleLia.Services;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IxleLia.UI.Converters
{
    class VisibleWhenNotNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no parameter the comparison is against null, so null collapses and anything
            // else is visible; with parameter "A", a value of "A" collapses.
            return !object.Equals(value, parameter) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so only one-way bindings can use this converter.
            throw new NotImplementedException();
        }
    }
}
