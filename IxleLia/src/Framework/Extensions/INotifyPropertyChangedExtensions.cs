/*
 * Rx streams over PropertyChanged for one property named by a lambda: ObservePropertyChanged
 * yields the source each time that property changes, ObserveProperty yields the property's new
 * value. A notification for all properties (empty name) counts as a change of every property.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Linq;

namespace IxleLia.Framework.Extensions
{
    public static class INotifyPropertyChangedExtensions
    {
        public static IObservable<TSource> ObservePropertyChanged<TSource, TProperty>(this TSource source, Expression<Func<TSource, TProperty>> property)
            where TSource : INotifyPropertyChanged
        {
            var propertyName = property.GetPropertySymbol();
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => source.PropertyChanged += h,
                    h => source.PropertyChanged -= h)
                .Where(e => string.IsNullOrEmpty(e.EventArgs.PropertyName) || e.EventArgs.PropertyName == propertyName)
                .Select(e => source);
        }

        public static IObservable<TProperty> ObserveProperty<TSource, TProperty>(this TSource source, Expression<Func<TSource, TProperty>> property)
            where TSource : INotifyPropertyChanged
        {
            var getValue = property.Compile();
            return source.ObservePropertyChanged(property).Select(getValue);
        }
    }
}
