/*
 * Source of view messages, announced through the ViewMessageSent event.
 */
using System;

namespace IxleLia.Framework.UI
{
    public interface ISendViewMessages
    {
        event EventHandler<ViewMessageSentEventArgs> ViewMessageSent;
    }
}
