/*
 * Multi-value converter used by the resource-key binding. It takes the target element and a raw
 * key, optionally turns the key into the actual resource key, and returns the resource found from
 * that element's place in the tree. It only converts one way.
 */
namespace IxleLia.Framework.UI.MarkupExtensions
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter that resolves a <see cref="ResourceKey"/> from its value
    /// </summary>
    internal class ResourceKeyToResourceConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a object value to a Resource
        /// </summary>
        /// <param name="values">Array containing the <see cref="FrameworkElement"/> as the first element and the <see cref="ResourceKey"/> as the second element.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>
        /// Resource from the values
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values, like a null key below, yields null instead of a lookup.
            if (values.Length < 2) 
            {
                return null;
            }

            var frameworkElement = values[0] as FrameworkElement;

            if (frameworkElement == null) 
            {
                frameworkElement = parameter as FrameworkElement;
            }

            object value = values[1];

            if (value == null || frameworkElement == null) 
            {
                return null;
            }

            // A key converter, when set, takes precedence and StringFormat is then ignored; with
            // StringFormat "{0}Brush" and key Accent, the lookup uses AccentBrush.
            if (this.ResourceKeyConverter != null)
            {
                value = this.ResourceKeyConverter.Convert(value, targetType, this.ConverterParameter, culture);
            } 
            else if(this.StringFormat != null)
            {
                value = string.Format(this.StringFormat, value.ToString());
            }
            // TryFindResource searches the element, its ancestors and the application resources,
            // and returns null when the key is not found.
            return frameworkElement.TryFindResource(value);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public IValueConverter ResourceKeyConverter { get; set; }

        public object ConverterParameter { get; set; }

        public string StringFormat { get; set; }
    }
}
