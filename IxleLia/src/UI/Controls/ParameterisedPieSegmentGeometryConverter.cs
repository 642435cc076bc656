/*
 * A multi-binding converter that reads center x, center y, inner radius, outer radius, rotation
 * angle and wedge angle, in that order, and returns a ring segment geometry. It returns null when
 * fewer than six values arrive or when any value is still unset. Converting back always throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IxleLia.UI.Controls
{
	internal class ParameterisedPieSegmentGeometryConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType,
							  object parameter, CultureInfo culture)
		{
			// Bindings that have not yet resolved supply DependencyProperty.UnsetValue, so null is
			// returned until all six are ready.
			if (values.Length < 6 || values.Any(v => v == DependencyProperty.UnsetValue))
				return null;

			// Each value is unboxed directly as a double, so a bound value of any other type, such
			// as an int, throws.
			var centerX = (double)values[0];
			var centerY = (double)values[1];

			var innerRadius = (double)values[2];
			var radius = (double)values[3];

			var rotationAngle = (double)values[4];
			var wedgeAngle = (double)values[5];

			return PieGeometryHelpers.CreateGeometry(centerX, centerY, radius,
													 innerRadius,
													 rotationAngle, wedgeAngle);
		}

		public object[] ConvertBack(object value, Type[] targetTypes,
									object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
