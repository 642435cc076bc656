using System;
using System.Linq.Expressions;

namespace SetupUI.Framework
{
    /// <summary>
    /// Contains static helper methods for WeakEventHandler objects.
    /// </summary>
    public static class WeakEventHandler<TEventArgs> where TEventArgs : EventArgs
    {
        /// <summary>
        /// Registers an event handler with a weak reference to the listener, thus avoiding memory leaks in a
        /// way similar to the WPF BindingOperations.SetBinding method.
        /// </summary>
        /// <example>
        /// public myClass()
        /// {
        ///     WeakEventHandler.Register(
        ///         source, // event source
        ///         (src, h) => src.SomeEvent += h, // register event handler on source
        ///         (src, h) => src.SomeEvent -= h, // deregister event handler on source
        ///         this, // event target
        ///         myClass.OnEvent); // static event handler function
        /// }
        /// private static void OnEvent(EventTargetType1 This, object sender, MyEventArgType args)
        /// {
        ///     This.HandleEvent(sender, args);
        /// }
        /// </example>
        /// <param name="senderObject">The event source instance.</param>
        /// <param name="registerEvent">Delegate for registering the event handler with the event.</param>
        /// <param name="deregisterEvent">Delegate for deregistering the event handler; may be null.</param>
        /// <param name="listeningObject">The event target instance (the object that will handle the event).</param>
        /// <param name="forwarderAction">Static method that handles the event. Be sure that the passed method is static,
        /// or you may accidentally root the listening object anyway.</param>
        /// <returns>The WeakEventHandler object that manages the lifetime of the event receiver;
        /// can be used to deregister the event proactively.</returns>
        public static WeakEventHandler Register<TEventSource, TEventListener>(
            TEventSource senderObject,
            Action<TEventSource, EventHandler<TEventArgs>> registerEvent,
            Action<TEventSource, EventHandler<TEventArgs>> deregisterEvent,
            TEventListener listeningObject,
            Action<TEventListener, object /*eventSender*/, TEventArgs> forwarderAction)
            where TEventSource : class
            where TEventListener : class
        {
            if (senderObject == null) throw new ArgumentNullException("senderObject");
            if (listeningObject == null) throw new ArgumentNullException("listeningObject");
            WeakEventHandler.VerifyDelegate(registerEvent, "registerEvent");
            if (deregisterEvent != null)
                WeakEventHandler.VerifyDelegate(deregisterEvent, "deregisterEvent");
            WeakEventHandler.VerifyDelegate(forwarderAction, "forwarderAction");

            WeakEventHandler wrapper = new WeakEventHandler(listeningObject);
            EventHandler<TEventArgs> eventHandler = MakeDeregisterCodeAndWeakEventHandler(
                wrapper,
                senderObject,
                deregisterEvent,
                forwarderAction);

            registerEvent(senderObject, eventHandler);
            return wrapper;
        }

        /// <summary>
        /// Creates a new weak event handler. After doing that, fills wrapper.deregisterCode and returns an event handler that can be attached
        /// to the event. 
        /// </summary>
        private static EventHandler<TEventArgs> MakeDeregisterCodeAndWeakEventHandler<TEventSource, TEventListener>(
            WeakEventHandler weh,
            TEventSource senderObject,
            Action<TEventSource, EventHandler<TEventArgs>> deregisterEvent,
            Action<TEventListener, object /*eventSender*/, TEventArgs> forwarderAction)
            where TEventSource : class
            where TEventListener : class
        {
            EventHandler<TEventArgs> eventHandler = null;
            if (deregisterEvent != null)
            {
                weh.deregisterCode = delegate
                {
                    deregisterEvent(senderObject, eventHandler);
                };
            }

            eventHandler = delegate(object sender, TEventArgs args)
            {
                TEventListener target = (TEventListener) weh.listeningReference.Target;
                if (target != null)
                {
                    forwarderAction(target, sender, args);
                }
                else
                {
                    weh.Deregister();
                }
            };

            return eventHandler;
        }
    }

    /// <summary>
    /// Manages a weak event handler. See the WeakEventHandler.Register method and class for more details.
    /// </summary>
    public sealed class WeakEventHandler
    {
        /// <summary>
        /// The weak reference to the target. Must also be kept as a strong field to prevent premature garbage collection.
        /// </summary>
        internal readonly WeakReference listeningReference;

        /// <summary>
        /// Delegate used for deregistering the event handler.
        /// </summary>
        internal Action deregisterCode;

        internal WeakEventHandler(object listeningObject)
        {
            this.listeningReference = new WeakReference(listeningObject);
        }

        /// <summary>
        /// Registers an event handler with a weak reference to the listener, thus avoiding memory leaks in a
        /// way similar to the WPF BindingOperations.SetBinding method.
        /// </summary>
        /// <example>
        /// public myClass()
        /// {
        ///     WeakEventHandler.Register(
        ///         source, // event source
        ///         (src, h) => src.SomeEvent += h, // register event handler on source
        ///         (src, h) => src.SomeEvent -= h, // deregister event handler on source
        ///         this, // event target
        ///         myClass.OnEvent); // static event handler function
        /// }
        /// private static void OnEvent(EventTargetType1 This, object sender, MyEventArgType args)
        /// {
        ///     This.HandleEvent(sender, args);
        /// }
        /// </example>
        /// <param name="senderObject">The event source instance.</param>
        /// <param name="registerEvent">Delegate for registering the event handler with the event.</param>
        /// <param name="deregisterEvent">Delegate for deregistering the event handler; may be null.</param>
        /// <param name="listeningObject">The event target instance (the object that will handle the event).</param>
        /// <param name="forwarderAction">Static method that handles the event. Be sure that the passed method is static,
        /// or you may accidentally root the listening object anyway.</param>
        /// <returns>The WeakEventHandler object that manages the lifetime of the event receiver;
        /// can be used to deregister the event proactively.</returns>
        public static WeakEventHandler Register<TEventSource, TEventListener>(
            TEventSource senderObject,
            Action<TEventSource, EventHandler> registerEvent,
            Action<TEventSource, EventHandler> deregisterEvent,
            TEventListener listeningObject,
            Action<TEventListener, object /*eventSender*/, EventArgs /*eventArgs*/> forwarderAction)
            where TEventSource : class
            where TEventListener : class
        {
            if (senderObject == null) throw new ArgumentNullException("senderObject");
            if (listeningObject == null) throw new ArgumentNullException("listeningObject");
            WeakEventHandler.VerifyDelegate(registerEvent, "registerEvent");
            WeakEventHandler.VerifyDelegate(deregisterEvent, "deregisterEvent");
            WeakEventHandler.VerifyDelegate(forwarderAction, "forwarderAction");

            WeakEventHandler wrapper = new WeakEventHandler(listeningObject);
            EventHandler eventHandler = wrapper.MakeDeregisterCodeAndWeakEventHandler(
                senderObject,
                deregisterEvent,
                forwarderAction);

            registerEvent(senderObject, eventHandler);
            return wrapper;
        }

        /// <summary>
        /// Deregisters the listener. This makes the WeakEventListener stop listening for events.
        /// This method is useful when both objects already are kept alive by strong references
        /// originating from elsewhere.
        /// </summary>
        public void Deregister()
        {
            if (deregisterCode != null)
            {
                deregisterCode();
                deregisterCode = null;
            }
        }

        internal static void VerifyDelegate(Delegate d, string parameterName)
        {
            if (d == null)
            {
               throw new ArgumentNullException(parameterName);
            }
        }

        /// <summary>
        /// Creates a new weak event handler wrapper. After doing that, fills wrapper.deregisterCode and returns an event handler that can be attached
        /// to the event. 
        /// </summary>
        private EventHandler MakeDeregisterCodeAndWeakEventHandler<TEventSource, TEventListener>(
            TEventSource senderObject,
            Action<TEventSource, EventHandler> deregisterEvent,
            Action<TEventListener, object /*eventSender*/, EventArgs /*eventArgs*/> forwarderAction)
            where TEventSource : class
            where TEventListener : class
        {
            EventHandler eventHandler = null;
            deregisterCode = delegate
            {
                deregisterEvent(senderObject, eventHandler);
            };

            eventHandler = delegate(object sender, EventArgs args)
            {
                TEventListener target = (TEventListener) listeningReference.Target;
                if (target != null)
                {
                    forwarderAction(target, sender, args);
                }
                else
                {
                    // Local reference long gone.
                    Deregister();
                }
            };

            return eventHandler;
        }
    }
}
