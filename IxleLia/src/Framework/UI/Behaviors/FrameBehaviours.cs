/*
 * Provides an attached BindableSource property for a Frame; each change of its value makes the
 * frame navigate to the new address.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxleLia.Framework.UI.Behaviors
{
	public static class FrameBehaviours
	{
		#region BindableSourceProperty

		public static readonly DependencyProperty BindableSourceProperty =
			DependencyProperty.RegisterAttached("BindableSource", typeof(object), typeof(FrameBehaviours), new UIPropertyMetadata(null, BindableSourcePropertyChanged));

		public static object GetBindableSource(DependencyObject obj) => obj.GetValue(BindableSourceProperty);

		public static void SetBindableSource(DependencyObject obj, object value) => obj.SetValue(BindableSourceProperty, value);

		public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Setting the property on anything other than a Frame is ignored.
			if (!(o is Frame frame))
			{
				return;
			}

			Uri uri = null;

			// A string becomes a Uri, and a null, empty or whitespace string gives null. A Uri is
			// used as is. Any other value leaves uri null, and Navigate is still called with it.
			if (e.NewValue is string)
			{
				var pageURL = e.NewValue as string;
				uri = string.IsNullOrWhiteSpace(pageURL) ? null : new Uri(pageURL);
			}
			else if (e.NewValue is Uri)
			{
				uri = e.NewValue as Uri;
			}

			frame.NavigationService.Navigate(uri);
		}

		#endregion
	}
}
