/*
 * Builds a frozen ring segment between two radii, starting at one angle and spanning a wedge
 * angle.
 */
using System.Windows;
using System.Windows.Media;

namespace IxleLia.UI.Controls
{
	internal class PieGeometryHelpers
	{
		public static PathGeometry CreateGeometry(double centerX, double centerY,
												  double radius, double innerRadius,
												  double rotationAngle, double wedgeAngle)
		{
			// A negative inner radius is treated as zero, which collapses the inner arc to the
			// center point and gives a plain pie slice.
			if (innerRadius < 0)
				innerRadius = 0;

			// Angles use the MathUtils convention, with 0 at the top and angles increasing
			// clockwise.
			var startInner = MathUtils.PolarToCartesianCoordinates(centerX, centerY,
																   innerRadius,
																   rotationAngle);
			var endInner = MathUtils.PolarToCartesianCoordinates(centerX, centerY,
																 innerRadius,
																 rotationAngle + wedgeAngle);

			var startOuter = MathUtils.PolarToCartesianCoordinates(centerX, centerY,
																   radius,
																   rotationAngle);
			var endOuter = MathUtils.PolarToCartesianCoordinates(centerX, centerY,
																 radius,
																 rotationAngle + wedgeAngle);

			var geometry = new PathGeometry();

			var figure = new PathFigure();
			geometry.Figures.Add(figure);

			figure.StartPoint = startInner;

			// The path goes clockwise along the inner arc, out to the outer radius, back
			// counterclockwise along the outer arc, then inward to its start point. isLargeArc is
			// set when the wedge exceeds 180 degrees, so each arc goes the way round that matches
			// the wedge.
			figure.Segments.Add(new ArcSegment(endInner,
											   new Size(innerRadius, innerRadius),
											   wedgeAngle,
											   wedgeAngle > 180,
											   SweepDirection.Clockwise,
											   true));
			figure.Segments.Add(new LineSegment(endOuter, true));

			figure.Segments.Add(new ArcSegment(startOuter,
											   new Size(radius, radius),
											   wedgeAngle,
											   wedgeAngle > 180,
											   SweepDirection.Counterclockwise,
											   true));
			figure.Segments.Add(new LineSegment(startInner, true));

			// Freezing makes the geometry read-only and usable from other threads.
			geometry.Freeze();
			return geometry;
		}
	}
}
