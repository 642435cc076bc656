/*
 * Base class of the panels shown by the notification panel service. Close asks the host to close
 * the panel by raising CloseRequested; panels can be closed by the user unless a subclass says
 * otherwise.
 */
using System;
using IxleLia.Framework.UI;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    public class NotificationPanelViewModel : ViewModel, INotificationPanelViewModel
    {
        public event EventHandler<EventArgs> CloseRequested;

        public virtual bool IsManualCloseEnabled => true;

        public void Close()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
