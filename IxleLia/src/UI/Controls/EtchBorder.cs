/*
 * A control with its own Content plus corner radius, etch thickness and etch brush properties. Its
 * appearance comes from a default style keyed by its own type. When Content changes, the callback
 * moves the old and new values in and out of the control's logical children. The control is not
 * focusable by default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace IxleLia.UI.Controls
{
	/// <summary>
	/// Lets a child element written inside the tag in XAML become the Content value.
	/// </summary>
	[ContentProperty("Content")]
	public class EtchBorder : Control
	{
		static EtchBorder()
		{
			EtchBrushProperty =
				DependencyProperty.Register("EtchBrush",
											typeof(Brush),
											typeof(EtchBorder),
											new UIPropertyMetadata(null));

			ContentProperty =
				DependencyProperty.Register("Content",
											typeof(object),
											typeof(EtchBorder),
											new UIPropertyMetadata(null,
																   OnContentPropertyChanged));

			EtchThicknessProperty =
				DependencyProperty.Register("EtchThickness",
											typeof(Thickness),
											typeof(EtchBorder),
											new UIPropertyMetadata(new Thickness()));

			CornerRadiusProperty =
				DependencyProperty.Register("CornerRadius",
											typeof(CornerRadius),
											typeof(EtchBorder),
											new UIPropertyMetadata(new CornerRadius()));

			// The border is skipped when focus moves by keyboard unless a caller sets Focusable
			// again.
			FocusableProperty.OverrideMetadata(typeof(EtchBorder),
											   new FrameworkPropertyMetadata(false));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(EtchBorder),
													 new FrameworkPropertyMetadata(typeof(EtchBorder)));
		}


		public CornerRadius CornerRadius
		{
			get => (CornerRadius)GetValue(CornerRadiusProperty);
			set => SetValue(CornerRadiusProperty, value);
		}

		public static readonly DependencyProperty CornerRadiusProperty;

		public Thickness EtchThickness
		{
			get => (Thickness)GetValue(EtchThicknessProperty);
			set => SetValue(EtchThicknessProperty, value);
		}

		public static readonly DependencyProperty EtchThicknessProperty;

		public Brush EtchBrush
		{
			get => (Brush)GetValue(EtchBrushProperty);
			set => SetValue(EtchBrushProperty, value);
		}

		public static readonly DependencyProperty EtchBrushProperty;

		public object Content
		{
			get => GetValue(ContentProperty);
			set => SetValue(ContentProperty, value);
		}

		public static readonly DependencyProperty ContentProperty;

		private static void OnContentPropertyChanged(DependencyObject d,
													 DependencyPropertyChangedEventArgs e)
		{
			// The callback is registered only for this type, so d is always an EtchBorder.
			var border = d as EtchBorder;
			// The old value is removed before the new one is added, so replacing content leaves
			// only the current value as a logical child. Null on either side is skipped.
			if (e.OldValue != null)
				border.RemoveLogicalChild(e.OldValue);
			if (e.NewValue != null)
				border.AddLogicalChild(e.NewValue);
		}
	}
}
