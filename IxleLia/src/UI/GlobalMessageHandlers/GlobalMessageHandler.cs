/*
 * Base class of the handlers that listen on the application messenger for the whole session. The
 * container starts each one (IStartable) and Start subscribes it to its messages.
 */
using Autofac;
using IxleLia.Framework;

namespace IxleLia.UI.GlobalMessageHandlers
{
    public abstract class GlobalMessageHandler : IStartable
    {
        protected GlobalMessageHandler(Messenger messenger)
        {
            Messenger = messenger;
        }

        protected Messenger Messenger { get; }

        public void Start()
        {
            SubscribeToMessages();
        }

        protected virtual void SubscribeToMessages()
        {
        }
    }
}
