/*
 * Turns a collection's CollectionChanged event into an observable of Unit, attaching the handler
 * on subscribe and detaching it on dispose; the change arguments are dropped, so subscribers learn
 * only that something changed.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace IxleLia.Framework.Extensions
{
    public static class INotifyCollectionChangedExtensions
    {
        public static IObservable<Unit> ObserveCollectionChanged(this INotifyCollectionChanged source)
        {
            return Observable.FromEvent<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                handler => (_, e) => handler(e),
                handler => source.CollectionChanged += handler,
                handler => source.CollectionChanged -= handler
            ).Select(_ => Unit.Default);
        }
    }
}
