/*
 * Places each child along a horizontal time axis. A child's attached StartTime and EndTime, in
 * seconds, are multiplied by the panel width divided by TotalDuration to get its x position and
 * width. Every child spans the full height. A change to TotalDuration re-arranges the panel, and a
 * change to a child's times re-arranges that child's parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxleLia.UI.Controls
{
	public class KeyBandPanel : Panel
	{
		#region Dependency
		public static readonly DependencyProperty TotalDurationProperty =
			DependencyProperty.Register("TotalDuration", typeof(TimeSpan),
										typeof(KeyBandPanel),
										new FrameworkPropertyMetadata(default(TimeSpan),
																	  FrameworkPropertyMetadataOptions.AffectsArrange));

		public TimeSpan TotalDuration
		{
			get => (TimeSpan)GetValue(TotalDurationProperty);
			set => SetValue(TotalDurationProperty, value);
		}


		public static readonly DependencyProperty StartTimeProperty =
			DependencyProperty.RegisterAttached("StartTime", typeof(TimeSpan),
												typeof(KeyBandPanel),
												new FrameworkPropertyMetadata
													(default(TimeSpan),
													 FrameworkPropertyMetadataOptions.AffectsParentArrange));

		public static TimeSpan GetEndTime(DependencyObject obj)
		{
			return (TimeSpan)obj.GetValue(EndTimeProperty);
		}

		public static void SetEndTime(DependencyObject obj, double value)
		{
			obj.SetValue(EndTimeProperty, TimeSpan.FromSeconds(value));
		}

		public static readonly DependencyProperty EndTimeProperty =
			DependencyProperty.RegisterAttached("EndTime", typeof(TimeSpan),
												typeof(KeyBandPanel),
												new FrameworkPropertyMetadata
													(default(TimeSpan),
													 FrameworkPropertyMetadataOptions.AffectsParentArrange));

		public static TimeSpan GetStartTime(DependencyObject obj)
		{
			return (TimeSpan)obj.GetValue(StartTimeProperty);
		}

		public static void SetStartTime(DependencyObject obj, double value)
		{
			obj.SetValue(StartTimeProperty, TimeSpan.FromSeconds(value));
		}

		#endregion

		#region Overrides
		/// <summary>
		/// Every child is measured with the full available size. The size returned is the base
		/// result, not a value computed from the children.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			foreach (UIElement item in Children)
				item.Measure(availableSize);

			return base.MeasureOverride(availableSize);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// For a width of 600 and a TotalDuration of 120 seconds, one second is 5 pixels, so a
			// band from 30 to 45 seconds sits at x = 150 with width 75. A duration of zero or less
			// gives 0, and then no child is arranged at all.
			var secondWidth = (TotalDuration.TotalSeconds > 0)
								? (finalSize.Width / TotalDuration.TotalSeconds)
								: 0;

			if (secondWidth > 0)
				foreach (UIElement el in Children)
				{
					var xPosition = GetStartTime(el).TotalSeconds
									* secondWidth;
					var xEnd = GetEndTime(el).TotalSeconds * secondWidth;
					var childWidth = xEnd - xPosition;
					// An end time earlier than the start time gives a zero-width band instead of a
					// negative one.
					childWidth = childWidth < 0 ? 0 : childWidth;

					var height = finalSize.Height<0? 0: finalSize.Height;

					el.Arrange(new Rect(xPosition, 0, childWidth, height));
				}

			return finalSize;
		}

		#endregion
	}
}
