using System;
using System.Windows.Data;

namespace IxleLia.UI.Converters
{
    /// <summary>
    /// Converts a double value by applying a scaling factor.
    /// </summary>
    public class DoubleScalingConverter : IValueConverter
    {
        /// <summary>
        /// Kept above zero by the setter, so ConvertBack never divides by zero.
        /// </summary>
        private double _scaleFactor;

        /// <summary>
        /// Creates a new instance of the DoubleScalingConverter class using a default scaling factor of one.
        /// </summary>
        public DoubleScalingConverter()
        {

            // Goes through the setter so the default also passes the positive check.
            ScaleFactor = 1;
        }

        /// <summary>
        /// Gets or sets the scaling factor. This must be greater than 0.
        /// </summary>
        public double ScaleFactor
        {
            get
            {
                return _scaleFactor;
            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("value must be greater than 0", "value");
                }
                _scaleFactor = value;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast requires a boxed double, so an int or string value throws
            // InvalidCastException; with ScaleFactor 2, 3.5 becomes 7.0.
            return (double) value * ScaleFactor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Undoes Convert, so with ScaleFactor 2, 7.0 returns 3.5.
            return (double) value / ScaleFactor;
        }
    }
}
