/*
 * Raises PropertyChanged whenever the value at a property path on a source object changes. It does
 * this by binding that path one-way to a private dependency property and reacting to its change
 * callback. Dispose stops the notifications and removes the binding.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace IxleLia.Framework.UI
{
    public class PropertyChangedObserver : DependencyObject, IDisposable
    {
        public event EventHandler<EventArgs> PropertyChanged;
        /// <summary>
        /// WPF calls OnPropertyChanged only when the bound value actually differs from the previous
        /// one.
        /// </summary>
        static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangedObserver), new UIPropertyMetadata(null, OnPropertyChanged));
        bool _isDisposed;

        public PropertyChangedObserver(object source, PropertyPath path)
        {
            var binding = new Binding()
                          {
                              Source = source,
                              Path = path,
                              Mode = BindingMode.OneWay,
                          };
            BindingOperations.SetBinding(this, ValueProperty, binding);
        }

        static void OnPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as PropertyChangedObserver).OnPropertyChanged();
        }

        void OnPropertyChanged()
        {
            if (!_isDisposed)
            {
                RaisePropertyChanged();
            }
        }

        void RaisePropertyChanged()
        {
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            // The flag is set before clearing bindings so that the value reverting on unbinding
            // raises no final notification.
            _isDisposed = true;
            BindingOperations.ClearAllBindings(this);
        }
    }
}
