/*
 * Subscribes a handler to value changes of a dependency property on one object, using the property
 * descriptor for that object's runtime type.
 */
namespace IxleLia.Framework.UI.Extensions
{
    using System;
    using System.ComponentModel;
    using System.Windows;

    public static class DependencyPropertyExtensions
    {
        public static void AddPropertyChangedHandler(this DependencyProperty property, DependencyObject instance, EventHandler eventHandler)
        {
            DependencyPropertyDescriptor.FromProperty(property, instance.GetType()).AddValueChanged(instance, eventHandler);
        }
    }
}
