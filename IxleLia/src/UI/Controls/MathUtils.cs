/*
 * Converts a radius and an angle in degrees into a point around a given center.
 */
using System;
using System.Windows;

namespace IxleLia.UI.Controls
{
	public static class MathUtils
	{
		public static Point PolarToCartesianCoordinates(double centerX,
														double centerY,
														double radius,
														double angle)
		{
			// Convert the angle from degrees to radians.
			// With radians, we can then compute the cosine and sine.
			var radians = (Math.PI / 180) * (angle - 90);

			// Subtracting 90 degrees puts angle 0 at the top. Angle 0 gives (cx, cy - r) and angle
			// 90 gives (cx + r, cy), and because screen y grows downward, angles increase
			// clockwise.
			var cosAngle = radius * Math.Cos(radians);
			var sinAngle = radius * Math.Sin(radians);

			return new Point(cosAngle + centerX, sinAngle + centerY);
		}
	}
}
