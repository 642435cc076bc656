/*
 * Defines a borderless window type with transparency enabled, whose default style is looked up by
 * its own type. It adds a section padding whose default comes from an application resource, a
 * close-button flag, and a Resizable flag that can be attached to any element. All of its
 * dependency properties are registered in the static constructor, after the resource lookup.
 */
using System.Windows;

namespace IxleLia.UI.Controls
{
	public class DialogWindow : Window
	{
		private static readonly Thickness _defaultSectionBorderPadding;

		static DialogWindow()
		{
			// This runs the first time the type is used, so Application.Current must exist and
			// hold the resource by then. FindResource throws if the key is not found.
			_defaultSectionBorderPadding = (Thickness)Application.Current.FindResource("DefaultSectionBorderPadding");

			SectionBorderPaddingProperty =
				DependencyProperty.Register
				("SectionBorderPadding",
				 typeof(Thickness),
				 typeof(DialogWindow),
				 new PropertyMetadata(_defaultSectionBorderPadding));

			// Registered as an attached property and read or written through GetResizable and
			// SetResizable, not through an instance property.
			ResizableProperty =
				DependencyProperty.RegisterAttached("Resizable",
													typeof(bool),
													typeof(DialogWindow),
													new UIPropertyMetadata(false));

			ShowCloseButtonProperty =
				DependencyProperty.Register("ShowCloseButton",
											typeof(bool),
											typeof(DialogWindow),
											new UIPropertyMetadata(false));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogWindow),
													 new FrameworkPropertyMetadata(typeof(DialogWindow)));
			// WPF allows AllowsTransparency to be true only with WindowStyle None, which is why
			// both defaults are overridden together.
			AllowsTransparencyProperty.OverrideMetadata(typeof(DialogWindow),
														new FrameworkPropertyMetadata(true));
			WindowStyleProperty.OverrideMetadata(typeof(DialogWindow),
												 new FrameworkPropertyMetadata(WindowStyle.None));

		}

		public Thickness SectionBorderPadding
		{
			get => (Thickness)GetValue(SectionBorderPaddingProperty);
			set => SetValue(SectionBorderPaddingProperty, value);
		}

		public static readonly DependencyProperty SectionBorderPaddingProperty;

		public static bool GetResizable(DependencyObject obj)
		{
			return (bool)obj.GetValue(ResizableProperty);
		}

		public static void SetResizable(DependencyObject obj, bool value)
		{
			obj.SetValue(ResizableProperty, value);
		}

		public static readonly DependencyProperty ResizableProperty;

		public bool ShowCloseButton
		{
			get => (bool)GetValue(ShowCloseButtonProperty);
			set => SetValue(ShowCloseButtonProperty, value);
		}

		public static readonly DependencyProperty ShowCloseButtonProperty;
	}
}
