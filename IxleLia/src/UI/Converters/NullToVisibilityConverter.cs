using System;
using System.Windows;
using System.Windows.Data;

namespace IxleLia.UI.Converters
{
    /// <summary>
    /// Despite its name, compares the value with the converter parameter; with no parameter this is
    /// a null check.
    /// </summary>
    class NullToVisibilityConverter : IValueConverter
    {
        public System.Windows.Visibility WhenNotNull { get; set; }

        /// <summary>
        /// WhenNotNull has no initializer, so it defaults to Visible, the first enum member.
        /// </summary>
        public Visibility WhenNull { get; set; } = Visibility.Collapsed;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var paramValue = parameter;
            return !object.Equals(value, paramValue) ? WhenNotNull : WhenNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        } 
    }
}
