/*
 * Application-wide message bus. Publish hands a message to every current subscriber of its runtime
 * type (or of a base type or interface of it); Messages<T>() is the stream of those messages.
 * Publishing is allowed from any thread and subscribers run on the publishing thread, so they use
 * ObserveOn/ObserveOnDispatcher where they touch the UI. The container registers one instance for
 * the whole application; ScopedMessenger gives a lifetime scope its own bus.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace IxleLia.Framework
{
    public class Messenger
    {
        private readonly Subject<object> _messages = new Subject<object>();

        public IObservable<T> Messages<T>()
        {
            return _messages.OfType<T>();
        }

        public void Publish<T>(T message)
        {
            _messages.OnNext(message);
        }
    }
}
