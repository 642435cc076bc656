using System;
using System.Globalization;
using System.Windows.Data;

namespace IxleLia.UI.Converters
{
    /// <summary>
    /// Shows a clipped-peak count, blank for zero and capped at "999+" above the limit, so 1500
    /// displays as "999+".
    /// </summary>
    public class ClippedPeaksCountConverter : IValueConverter
    {
        private const int MaxPeaksToDisplay = 999;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var peaks = System.Convert.ToInt32(value);
            if (peaks == 0)
            {
                return "";
            }

            if (peaks > MaxPeaksToDisplay)
            {
                return MaxPeaksToDisplay + "+";
            }

            // Values from 1 to 999 and negatives pass through as the original bound object, not as
            // the converted int.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
