using System;
using System.Windows.Data;

namespace IxleLia.UI.Converters
{
    /// <summary>
    /// Simple Converter, that compares a value with whatever is set in the TrueWhen Property.
    /// </summary>
    public class AnythingToBooleanConverter : IValueConverter
    {
        public object TrueWhen { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null bound value yields false.
            return value != null && value.Equals(TrueWhen);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a bool TrueWhen can be mapped back; any other type throws.
            if (TrueWhen is bool)
            {
                return value.Equals(TrueWhen);
            }
            throw new NotImplementedException();
        } 
    }
}
