/*
 * A XAML markup extension that takes a resource key from a binding instead of a fixed value. It
 * copies its own binding settings into a one-way binding for the key and pairs that with a binding
 * to the target element itself. It returns a multi-binding whose converter looks the key up from
 * that element. When the key's source changes, the multi-binding runs the converter again, so the
 * resolved resource follows the key.
 */
namespace IxleLia.Framework.UI.MarkupExtensions
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Markup Extension used to bind a <see cref="ResourceKey"/>
    /// </summary>
    public class ResourceKeyBindingExtension : MarkupExtension
    {
        /// <summary>
        /// When implemented in a derived class, returns an object that is set as the value of the target property for this markup extension.
        /// </summary>
        /// <returns>
        /// The object value to set on the property where the extension is applied.
        /// </returns>
        /// <param name="serviceProvider">Object that can provide services for the markup extension.</param>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Setup the binding to the ResourceKey
            var resourceKeyBinding = new Binding()
            {
                BindsDirectlyToSource = this.BindsDirectlyToSource,
                Mode = BindingMode.OneWay,
                Path = this.Path,
                XPath = this.XPath
            };

            // Only one source kind is applied, checked in the order ElementName, RelativeSource,
            // Source. For example, ElementName=Picker with Path=SelectedItem.Key reads the key
            // from that element. With none set, the binding uses the target's DataContext, as
            // ordinary WPF bindings do.
            if (this.ElementName != null)
            {
                resourceKeyBinding.ElementName = this.ElementName;
            }
            else if (this.RelativeSource != null)
            {
                resourceKeyBinding.RelativeSource = this.RelativeSource;
            }
            else if (this.Source != null)
            {
                resourceKeyBinding.Source = this.Source;
            }
            // A Self relative source yields the element whose property is being set, which is
            // where the resource lookup starts.
            var frameworkElementBinding = new Binding()
            {
                RelativeSource = new RelativeSource()
                {
                    Mode = RelativeSourceMode.Self
                }
            };

            // Create a MultiBinding
            var multiBinding = new MultiBinding()
            {
                // We need to give the resource to the same FrameworkElement whose property we are setting
                // so that we have access to a usable ResourceDictionary. This is to support things like
                // DynamicResourceBinding where the value might change. For Setters, the Style, and TargetType
                // within that Style, is unknown until runtime which means we cannot simply bind to something
                // like ElementName=$Self.TargetType or something like ElementName=$Self.Style.TargetType
                // because at design time we don't know exactly what those names would be for any given control.
                // We just know we need a FrameworkElement instance to provide to the ResolveResource method.
                Bindings =
                {
                    frameworkElementBinding,
                    resourceKeyBinding
                },
                Converter = new ResourceKeyToResourceConverter()
                {
                    ResourceKeyConverter = this.Converter,
                    ConverterParameter = this.ConverterParameter,
                    StringFormat = this.StringFormat
                }
            };

            // The order of Bindings matters, because the converter reads the element from index 0
            // and the key from index 1. For a dependency-property target, the multi-binding's
            // ProvideValue returns its binding expression, which is then set on that property.
            return multiBinding.ProvideValue(serviceProvider);
        }

        #region Properties

        /// <summary>
        /// Gets or sets AsyncState
        /// </summary>
        [DefaultValue("")]
        public object AsyncState { get; set; }

        /// <summary>
        /// Gets or sets BindsDirectlyToSource
        /// </summary>
        [DefaultValue(false)]
        public bool BindsDirectlyToSource { get; set; }

        /// <summary>
        /// Gets or sets Converter
        /// </summary>
        [DefaultValue("")]
        public IValueConverter Converter { get; set; }

        /// <summary>
        /// Gets or sets ConverterCulture
        /// </summary>
        [DefaultValue("")]
        [TypeConverter(typeof(System.Windows.CultureInfoIetfLanguageTagConverter))]
        public CultureInfo ConverterCulture { get; set; }

        /// <summary>
        /// Gets or sets ConverterParameter
        /// </summary>
        [DefaultValue("")]
        public object ConverterParameter { get; set; }

        /// <summary>
        /// Gets or sets ElementName
        /// </summary>
        [DefaultValue("")]
        public string ElementName { get; set; }

        /// <summary>
        /// Gets or sets Path
        /// </summary>
        [DefaultValue("")]
        public PropertyPath Path { get; set; }

        /// <summary>
        /// Gets or sets RelativeSource
        /// </summary>
        [DefaultValue("")]
        public System.Windows.Data.RelativeSource RelativeSource { get; set; }

        /// <summary>
        /// Gets or sets Source
        /// </summary>
        [DefaultValue("")]
        public object Source { get; set; }

        /// <summary>
        /// Gets or sets XPath
        /// </summary>
        [DefaultValue("")]
        public string XPath { get; set; }

        /// <summary>
        /// Gets or sets StringFormat
        /// </summary>
        [DefaultValue("")]
        public string StringFormat { get; set; }

        #endregion
    }
}
