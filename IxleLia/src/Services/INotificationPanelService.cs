using System;
using System.ComponentModel;
using IxleLia.Framework.UI;

namespace IxleLia.Services
{
    public interface INotificationPanelService : INotifyPropertyChanged
    {
        bool IsVisible { get; }
        bool IsManualCloseEnabled { get; }
        INotificationPanelViewModel ViewModel { get; }
        void ShowPanel(INotificationPanelViewModel viewModel);
        void HidePanel();
    }

    /// <summary>
    /// CloseRequested lets the panel ask its host to close it. IsManualCloseEnabled appears both
    /// here and on the panel service.
    /// </summary>
    public interface INotificationPanelViewModel : IViewModel, INotifyPropertyChanged
    {
        event EventHandler<EventArgs> CloseRequested;
        bool IsManualCloseEnabled { get; }
    }
}
