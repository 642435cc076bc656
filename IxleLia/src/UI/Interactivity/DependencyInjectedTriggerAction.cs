/*
 * Trigger action that XAML creates, so it cannot take constructor arguments. When attached it
 * fills each of its public settable properties that is still empty and whose type the container
 * knows (services such as IDialogService) from the application's container.
 */
using System.Linq;
using System.Windows;
using Autofac;
using IxleLia.Framework;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public abstract class DependencyInjectedTriggerAction<T> : TriggerAction<T> where T : DependencyObject
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            InjectProperties();
        }

        private void InjectProperties()
        {
            var container = ContainerProvider.Container;
            if (container == null)
            {
                return;
            }

            var properties = GetType().GetProperties()
                .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(DependencyObject));
            foreach (var property in properties)
            {
                if (property.GetValue(this, null) == null && container.IsRegistered(property.PropertyType))
                {
                    property.SetValue(this, container.Resolve(property.PropertyType), null);
                }
            }
        }
    }
}
