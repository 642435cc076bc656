/*
 * Adorns a DataGridCell with a 10 by 10 black square anchored at its bottom-right corner. The
 * negative right and bottom margins push the square 5 pixels past both edges, so it straddles the
 * corner. Measuring returns the square's own size, and arranging gives it the full final size so
 * its alignment decides where it sits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxleLia.Framework.UI.Behaviors
{
	internal class DataGridDragFillAdorner : Adorner
	{
		private readonly Rectangle _rectangle;

		public DataGridDragFillAdorner(DataGridCell adornedElement)
			: base(adornedElement)
		{
			_rectangle = new Rectangle
			{
				Width = 10,
				Height = 10,
				Fill = Brushes.Black,
				VerticalAlignment = VerticalAlignment.Bottom,
				HorizontalAlignment = HorizontalAlignment.Right,
				Margin = new Thickness(0, 0, -5, -5)
			};
			AddVisualChild(_rectangle);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			_rectangle.Measure(constraint);
			return _rectangle.DesiredSize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			_rectangle.Arrange(new Rect(new Point(), finalSize));
			return finalSize;
		}

		protected override Visual GetVisualChild(int index)
		{
			return _rectangle;
		}

		protected override int VisualChildrenCount => 1;
	}
}
