/*
 * Defines an empty base type for view messages and event arguments that carry one message to
 * subscribers.
 */
using System;

namespace IxleLia.Framework.UI
{

    public class ViewMessage
    {
    }

    public class ViewMessageSentEventArgs : EventArgs
    {
        public ViewMessageSentEventArgs(ViewMessage message)
        {
            this.Message = message;
        }
        public ViewMessage Message { get; private set; }
    }
}
