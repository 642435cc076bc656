/*
 * Rx helpers: a subscription that holds its target only weakly and ends itself once the target is
 * collected, and a projection of any stream to Unit.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace IxleLia.Framework.Extensions
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// The subscription does not keep the target alive; the first item that arrives after the
        /// target is collected disposes the subscription instead of calling action.
        /// </summary>
        public static IDisposable SubscribeWeakly<T, TTarget>(this IObservable<T> observable, TTarget target, Action<TTarget, T> action)
        {            
            var weakReferenceToTarget = new WeakReference(target);

            IDisposable subscription = null;
            subscription = observable.Subscribe(item => {
                var targetRef = weakReferenceToTarget.Target;

                if (targetRef != null)
                {
                    action((TTarget)targetRef, item);
                }
                else
                {
                    subscription.Dispose();
                }
            });

            return subscription;
        }

        public static IObservable<Unit> AsUnit<T>(this IObservable<T> observable)
        {
            return observable.Select(_ => Unit.Default);
        }
    }
}
